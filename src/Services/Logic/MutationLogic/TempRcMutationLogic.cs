/*
 * Handles TempRc entities. Pre-logic stores the entity and ties it to the current session when the
 * session id parses as a number. Otherwise it gives the entity an expiry 30 minutes after the
 * database clock. No rights are checked. After the main save, the reverse step points the entity's
 * attached files at its key. When the context carries a copy-from-buffer argument, it also copies
 * buffered files to the entity in a new mutation context.
 */
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Threading;
using System.Threading.Tasks;
using System;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Constants;
using System.Linq;
using Briraria.Platform.DbDateTime;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class TempRcMutationLogic : BaseMutationLogic
    {
        protected ITempRc TempRc;

        public TempRcMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }
        /// <summary>
        /// Each attached file row is tracked, its object and document references are set to
        /// IsnTempRc, and all are saved in one call; with no files nothing is saved.
        /// </summary>
        private async Task ApplyTempRcReverseAsync(CancellationToken cancellationToken = default)
        {
            if (TempRc.RefFiles.Any())
            {
                foreach (var refFile in TempRc.RefFiles)
                {
                    DataContext.EnsureTracked(refFile);

                    refFile.IsnObject = TempRc.IsnTempRc;
                    refFile.IsnRefDoc = TempRc.IsnTempRc;
                }

                await DataContext.SaveChangesAsync(cancellationToken);
            }
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            TempRc = (ITempRc)entityEntry.Entity;
            // A session id that is missing or not numeric leaves IslSid unset, and the entity
            // relies on ExpirationDate instead, taken from database time rather than local time.
            if (long.TryParse(DataContextHelper.GetBrirariaSessionId(), out var sessionId))
            {
                TempRc.IslSid = sessionId;
            }
            else
            {
                TempRc.ExpirationDate = (await DbDateTime.UtcNowAsync(cancellationToken)).AddMinutes(30);
            }
        }

        /// <summary>
        /// Any user may save these entities; no right is required.
        /// </summary>
        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }

        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            await ApplyTempRcReverseAsync(cancellationToken);

            if (Context.TryGetValue<CustomArgumentCopyRefFilesFromBuffer>(out var copyRefFilesArg))
            {
                // The copy runs in a separate mutation context built from the same data context,
                // user and view context.
                var mutationContext = Helpers.MiddlewareHelper.CreateMutationContext(DataContext, User, true, DeloContext.ViewContext, extProtOperationType: ExtProtOperationType.Mutation, cancellationToken: cancellationToken);
                await MutationHelper.Value.CopyRefFilesFromBuffer((long)TempRc.IsnTempRc, 7, copyRefFilesArg, mutationContext);
            }
        }
    }
}
