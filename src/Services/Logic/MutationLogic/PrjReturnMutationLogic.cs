/*
 * Mutation logic for project return records. Pre-logic resolves the returned project record and,
 * for new returns, requires its original stage to be 7 or 8 unless the context carries
 * CustomArgumentReturnPrjRcInner. Rights depend on the change: filling ReturnDate needs both
 * endorse and sign rights, and anything else needs the register right on the original record.
 * Post-logic assigns keys to new rows and lets ReturnDate be filled only once while the current
 * stage is below 7. A reason is always required, and the shared current-flag and stage checks
 * follow.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class PrjReturnMutationLogic : BasePrjMutationLogic
    {
        protected IPrjReturn PrjReturn;

        public PrjReturnMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
            
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new CancellationToken())
        {
            PrjReturn = (IPrjReturn)entityEntry.Entity;
            await InitPrjRcFromReferenceAsync(nameof(PrjReturn.PrjRc), PrjReturn, cancellationToken);

            // The stage and number come from the original record, not from PrjRc with edits made
            // in this save.
            var originalReturnedPrjRc = DataContextHelper.GetOriginalEntity(PrjRc);
            // Setting CustomArgumentReturnPrjRcInner in the context skips the stage rule for new
            // returns.
            if (entityEntry.State == EntityState.Added && !Context.ContainsKey<CustomArgumentReturnPrjRcInner>())
            {
                // For example, stage 7 or 8 passes, while stage 6 throws TASK_114 with FreeNum and
                // the date as dd.MM.yyyy.
                if (originalReturnedPrjRc.PrjStage != 7L && originalReturnedPrjRc.PrjStage != 8L)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_114", originalReturnedPrjRc.FreeNum, originalReturnedPrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new CancellationToken())
        {
            // Missing either the endorse or the sign right throws OTHER_77.
            if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(PrjReturn.ReturnDate)))
            {
                if (!await PrjRcSecurityService.CanManageEndorseAsync(cancellationToken) || !await PrjRcSecurityService.CanManageSignAsync(cancellationToken))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_77");
                }
            }
            else if (!OriginalPrjRcSecurityService.CanRegister())
            {
                // Reached for added and deleted entries, and for modified ones whose ReturnDate
                // did not change.
                throw BusinessErrorLoc<BusinessLogicException>("TASK_123");
            }
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new CancellationToken())
        {
            if (entityEntry.State == EntityState.Added)
            {
                // Only new rows get a key; modified rows keep theirs.
                PrjReturn.IsnPrjReturn = await DataContextHelper.GetSeqAsync("seq_prj_return", cancellationToken);
            }
            else if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged(nameof(PrjReturn.ReturnDate)))
            {
                // The stage of the current PrjRc is checked here, so a stage of 7 or more blocks
                // filling ReturnDate.
                if (PrjRc.PrjStage >= 7L)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_72", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                // For example, going from null to a date passes, but changing one date to another
                // throws TASK_125.
                if (entityEntry.OriginalValues[nameof(PrjReturn.ReturnDate)] != null)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_125");
                }
            }

            // Checked for every entry that reaches this method, whether added or modified.
            if (string.IsNullOrEmpty(PrjReturn.Reason))
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_119");
            }

            CheckPrjRcCurrentFlag();
            CheckPrjStage(entityEntry);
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
