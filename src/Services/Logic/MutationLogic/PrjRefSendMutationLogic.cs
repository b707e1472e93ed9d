/*
 * Binds the addressee, then resolves its parent draft through the PrjRc reference. Rights are
 * checked only when the draft has no change of its own in this save. After the checks, a new row
 * gets a sequence key, the draft-level rules run, and an unsaved deleted row is detached. The
 * reverse pass then saves the parent draft.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Save rules for a draft's addressee (PrjRefSend): rights, numbering, draft stage and the
    /// mandatory rule.
    /// </summary>
    public class PrjRefSendMutationLogic : BasePrjMutationLogic
    {
        /// <summary>
        /// Set in the pre-logic step and read by the post-logic step, so that step must run first.
        /// </summary>
        protected IPrjRefSend PrjRefSend;

        public PrjRefSendMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new CancellationToken())
        {
            PrjRefSend = (IPrjRefSend)entityEntry.Entity;
            // The draft has to be loaded here, before the rights check, because that check reads
            // the draft's state.
            await InitPrjRcFromReferenceAsync(nameof(PrjRefSend.PrjRc), PrjRefSend, cancellationToken);
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new CancellationToken())
        {
            // When the draft is added, changed or deleted in this same save, no check is made
            // here.
            if (!PrjRcState.HasAnyChange())
            {
                // The read right is asked first, so a user without it gets OTHER_76 even when
                // OTHER_66 would also apply.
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
                // The key is taken only after the rights checks have passed.
                PrjRefSend.IsnPrjRefSend = await DataContextHelper.GetSeqAsync("seq_prj_ref_send", cancellationToken);
            }

            CheckPrjRcCurrentFlag();
            CheckPrjStage(entityEntry);
            // The addressee is validated against the PSND_M set of mandatory rules.
            await ValidatePrjMandatoryRulesAsync(entityEntry, PrjDefaultValuesExtensions.PSND_M, cancellationToken);

            // A deleted addressee that was never saved is let through by NotExistsEntityWare and
            // detached here.
            await DataContextHelper.DetachEntityIfDeletedAndNotInDbAsync<IPrjRefSend>(entityEntry, cancellationToken);
        }

        /// <summary>
        /// After the addressee is saved, the parent draft is saved as well.
        /// </summary>
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            await PrjSaveAsync(cancellationToken);
        }
    }
}
