/*
 * Mutation logic for rubric references that belong to a project record. Pre-logic stores the
 * entity in PrjRefRubric and resolves the owning project record through the PrjRc reference, and
 * the later steps read both. The rights check runs only when the owning record has no changes of
 * its own. Post-logic validates new rows, assigns their key, keeps DueRubric fixed, and applies
 * the shared project checks. The reverse step saves the project.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model.Helpers;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class PrjRefRubricMutationLogic : BasePrjMutationLogic
    {
        /// <summary>
        /// Set in ApplyPreLogicAsync; CheckRightsAsync and ApplyPostLogicAsync expect it to be
        /// filled.
        /// </summary>
        protected IPrjRefRubric PrjRefRubric;

        public PrjRefRubricMutationLogic(IServiceProvider provider, Briraria.Platform.Storage.Middleware.IMiddlewareContext context) : base(provider, context)
        {
                        
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new CancellationToken())
        {
            PrjRefRubric = (IPrjRefRubric)entityEntry.Entity;
            await InitPrjRcFromReferenceAsync(nameof(PrjRefRubric.PrjRc), PrjRefRubric, cancellationToken);
        }

        /// <summary>
        /// When the owning record has pending changes, this method passes without any check.
        /// </summary>
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new CancellationToken())
        {
            // Both read rights and the right to work with projects are required; the first one
            // missing decides the error code.
            if (!PrjRcState.HasAnyChange())
            {
                if (!await PrjRcSecurityService.CanReadAsync(cancellationToken))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_76");
                }

                if (!await PrjRcSecurityService.CanWorkWithPrjAsync(cancellationToken))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_66");
                }
            }
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new CancellationToken())
        {
            if (entityEntry.State == EntityState.Added)
            {
                // Required-value validation comes before the duplicate lookup, so an empty
                // DueRubric fails there first.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IPrjRefRubric, string>(PrjRefRubric.DueRubric, nameof(PrjRefRubric.DueRubric));

                // A duplicate is another row with the same IsnRefPrj and DueRubric pair.
                if (await DataContextHelper.EntityHasDoubleValueAsync<IPrjRefRubric>(entityEntry, cancellationToken, nameof(IPrjRefRubric.IsnRefPrj), nameof(IPrjRefRubric.DueRubric)))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_64");
                }

                // The key is drawn from the sequence only after both checks pass, so rejected
                // inserts take no sequence value.
                PrjRefRubric.IsnPrjRefRubric = await DataContextHelper.GetSeqAsync("seq_prj_ref_rubric", cancellationToken);
            }

            // This runs for every state, so an existing row can never change its DueRubric.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(PrjRefRubric.DueRubric));
            CheckPrjRcCurrentFlag();
            CheckPrjStage(entityEntry);
            // Mandatory-field rules are looked up under the code PRUB_M.
            await ValidatePrjMandatoryRulesAsync(entityEntry, "PRUB_M", cancellationToken);

            // Runs last, after all checks have passed for the entry.
            await DataContextHelper.DetachEntityIfDeletedAndNotInDbAsync<IPrjRefRubric>(entityEntry, cancellationToken);
        }

        /// <summary>
        /// Reversal saves the owning project.
        /// </summary>
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            await PrjSaveAsync(cancellationToken);
        }
    }
}
