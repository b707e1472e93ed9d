/*
 * Looks up the record that holds the current flag in a project record's batch, with a per-batch
 * cache on the Delo context so later checks on the same batch reuse the first answer instead of
 * querying again.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public partial class PrjRcMutationLogic : BasePrjMutationLogic
    {
        /// <summary>
        /// Returns the flagged record of the batch of prjRc, or null when prjRc is new and has no
        /// batch.
        /// </summary>
        private static async Task<IPrjRc> GetPrjRcForCheckingCurrentFlagAsync(IPrjRc prjRc, DeloContext deloContext, IDataContext dataContext, CancellationToken cancellationToken = default)
        {
            // A cached entry for this batch key short-circuits both the new-entity check and the
            // database query.
            if (deloContext.TryGetEntitiesCache(LastPrjRcKey(prjRc.IsnPrjBatch), out var entity))
            {
                return (IPrjRc)entity;
            }

            // A newly added record without a batch has no stored siblings to compare against, so
            // null is returned and nothing is cached.
            var isEntityAddedAndWithoutBatch = dataContext.Entry(prjRc).State == EntityState.Added && prjRc.IsnPrjBatch == null;
            if (isEntityAddedAndWithoutBatch)
            {
                return null;
            }

            // AsNoTracking yields database values rather than a tracked instance carrying unsaved
            // edits; SingleOrDefaultAsync throws if more than one row in the batch has CurrentFlag
            // 1.
            var result = await dataContext.PrjRcs
                .Where(p => p.IsnPrjBatch == prjRc.IsnPrjBatch && p.CurrentFlag == 1)
                .AsNoTracking()
                .SingleOrDefaultAsync(cancellationToken);
            // The result is stored even when it is null.
            deloContext.SetEntitiesCache(LastPrjRcKey(prjRc.IsnPrjBatch), result);
            return result;
        }
    }
}
