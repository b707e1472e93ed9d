/*
 * Runs the save-time business logic for a rubric reference attached to a document card.
 * ApplyPreLogicAsync stores the entity and its state in fields and resolves the owning card, and
 * the other steps read those fields. The rights check and the post-save validations then run
 * against that card. ApplyLogicReverseAsync gives a newly added reference a companion value row if
 * it has none, then calls RcSaveAsync.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class RefRubricMutationLogic : BasePrjDocMutationLogic
    {
        /// <summary>
        /// Set in ApplyPreLogicAsync and read by the later steps; ApplyLogicReverseAsync takes no
        /// entity entry, so it relies on the captured entity and state.
        /// </summary>
        protected IRefRubric RefRubric;
        protected EntityState RefRubricState;

        public RefRubricMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            RefRubric = (IRefRubric)entityEntry.Entity;
            RefRubricState = entityEntry.State;
            await InitDocRcFromReferenceAsync(nameof(IRefRubric.DocRc), RefRubric, cancellationToken);
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // No edit right is needed when the owning card is being added in the same save, or in
            // registration save mode.
            if (DocRcState == EntityState.Added || Context.IsRcSaveModeRegistr())
            {
                return;
            }

            if (!await OriginalDocRcSecurityService.CanEditAsync(CardRightDelo.EditRefRubric, cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                    CardRightNames.EditRefRubric);
            }
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.State == EntityState.Added)
            {
                // A new key is taken from the sequence only on insert, so an updated reference
                // keeps its existing key.
                RefRubric.IsnRefRubric = await DataContextHelper.GetSeqAsync("seq_ref_rubric", cancellationToken);
            }

            if (entityEntry.State.IsAddOrUpdate())
            {
                ValidateChildKindDoc(entityEntry, nameof(IRefRubric.KindDoc), DocRc.KindDoc);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IRefRubric, string>(RefRubric.DueRubric, nameof(IRefRubric.DueRubric));
                // DueRubric may be set when the reference is created but must not change
                // afterwards.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(IRefRubric.DueRubric));  
                
                // A duplicate is another reference with the same IsnRefDoc and DueRubric. The
                // error names the rubric's classifier and the card's number, with the date
                // formatted as dd.MM.yyyy.
                if (await DataContextHelper.EntityHasDoubleValueAsync<IRefRubric>(entityEntry,cancellationToken, nameof(IRefRubric.IsnRefDoc), nameof(IRefRubric.DueRubric)))
                {
                    var rubric = await DataContextHelper.RubricCachingService.GetRubricAsync(RefRubric.DueRubric, cancellationToken);
                    throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_PROPERTY_DOUBLE",
                        Resources.RefRubric_name, rubric.RubricCl.ClassifName, DocRc.FreeNum, DocRc.DocDate.ToString("dd.MM.yyyy"));
                }
                
            }

            // The mandatory-rule check under the "RUB_M" code runs for every state, deletions
            // included.
            await ValidateDocMandatoryRulesAsync(entityEntry, "RUB_M", cancellationToken);
        }

        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            if (RefRubricState == EntityState.Added)
            {
                // The value row is created only when none exists for this key, so running this
                // step again does not add a second row.
                if (!await DataContext.ArRubricValues.Where(p => p.IsnRefRubric == RefRubric.IsnRefRubric).AnyAsync(cancellationToken))
                {
                    var arRubricValue = DataContext.CreateArRubricValue();
                    arRubricValue.IsnRefRubric = RefRubric.IsnRefRubric;
                    RefRubric.ArRubricValue = arRubricValue;
                    DataContext.SetAddedState(arRubricValue);
                    await SaveChangesAsync(context =>
                    {
                        // The nested save carries the prj-doc skip-logic argument.
                        context.AddArgument(new CustomArgumentPrjDocSkipLogic());
                    }, cancellationToken);
                }
            }

            // The card save runs whatever the reference's state.
            await RcSaveAsync(cancellationToken);
        }
    }
}
