/*
 * Mutation logic for acquaintance records that belong to a document registration card.
 * ApplyPreLogicAsync binds the entity and resolves the parent card through
 * InitDocRcFromReferenceAsync. CheckRightsAsync lets a new card, registration save mode or the
 * user's own department as addressee pass without the card-edit right. ApplyPostLogicAsync assigns
 * a sequence key, validates the addressee department and cuts the send date to minutes. The
 * Acquaintance field, set in ApplyPreLogicAsync, is read by every later step, and
 * ApplyLogicReverseAsync ends with RcSaveAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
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
    /// <summary>
    /// Логика мутаций для <see cref="IAcquaintance"/>.
    /// </summary>
    public class AcquaintanceMutationLogic : BaseDocRcMutationLogic
    {
        /// <summary>
        /// Holds the entity under processing. ApplyPreLogicAsync assigns it, and CheckRightsAsync
        /// and ApplyPostLogicAsync read it.
        /// </summary>
        protected IAcquaintance Acquaintance;

        public AcquaintanceMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            Acquaintance = (IAcquaintance)entityEntry.Entity;

            // Resolves the parent card through the DocRc reference. DocRc is read later, when
            // KindDoc is validated against it.
            await InitDocRcFromReferenceAsync(nameof(IAcquaintance.DocRc), Acquaintance, cancellationToken);
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            // The base check runs first, so its failures come before any of the shortcuts below.
            await base.CheckRightsAsync(entityEntry, cancellationToken);

            // When the parent card is itself being added, or the context is in registration save
            // mode, no acquaintance-specific right is checked.
            if (DocRcState == EntityState.Added || Context.IsRcSaveModeRegistr())
            {
                return;
            }

            // A new acquaintance addressed to the user's own department needs no card-edit right.
            // For example, an added entry whose DueAdresat equals User.UserCl.DueDep returns here.
            // A null DueAdresat never takes this path.
            if (entityEntry.State == EntityState.Added &&
                Acquaintance.DueAdresat != null &&
                Acquaintance.DueAdresat == User.UserCl.DueDep)
            {
                return;
            }

            // In every other case the AcquaintanceRc edit right on the card is required, or a
            // NO_RIGHT business error is thrown.
            if (!await DocRcSecurityService.CanEditAsync(CardRightDelo.AcquaintanceRc, cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.AcquaintanceRc);
            }
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            // Only new rows draw a key from seq_acquaintance; updates keep their IsnAcquaintance.
            if (entityEntry.State == EntityState.Added)
            {
                Acquaintance.IsnAcquaintance =
                    await DataContextHelper.GetSeqAsync("seq_acquaintance", cancellationToken);
            }

            if (entityEntry.State.IsAddOrUpdate())
            {
                // The acquaintance's KindDoc must agree with the parent card's KindDoc.
                ValidateChildKindDoc(entityEntry, nameof(Acquaintance.KindDoc), DocRc.KindDoc);
                // DueAdresat may not change on update and is required, so the addressee is fixed
                // once it is set.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry,
                    nameof(Acquaintance.DueAdresat));
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IAcquaintance, string>(Acquaintance.DueAdresat,
                    nameof(Acquaintance.DueAdresat));

                // Loads the Adresat department. A missing department and one whose IsNode is 0
                // both raise InvalidOperationException.
                var department = await DataContextHelper.GetEntityFromReferenceAsync(Acquaintance,
                    p => p.Adresat,
                    cancellationToken);

                if (department == null)
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.CLASSIF_NOT_FOUND,
                        Resources.Acquaintance_Adresat_name, Resources.Acquaintance_name,
                        Resources.Department_name));
                }

                if (department.IsNode == 0)
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.DEPARTMENT_NOT_PERSON,
                        Resources.Acquaintance_Adresat_name, Resources.Acquaintance_name));
                }

                if (Acquaintance.SendDate != null)
                {
                    // Drops everything below minutes, so the stored send date keeps minute
                    // precision.
                    Acquaintance.SendDate = Acquaintance.SendDate.Value.TruncateToMin();
                }
            }
        }

        /// <summary>
        /// Saving the card is the final step after the acquaintance changes.
        /// </summary>
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            await RcSaveAsync(cancellationToken);
        }
    }
}
