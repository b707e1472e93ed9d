using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services
{
    public partial class DataContextHelperService
    {
        /// <summary>
        /// Whether the database's event feed works: 0 when a trigger of the database writes the
        /// feed table (a trigger of the user's own whose function names evnt_feed), 1 when none does,
        /// so that events of changes are not recorded and no cache can be kept by them.
        /// </summary>
        public async Task<int> CheckFeedWorksAsync(CancellationToken cancellationToken = default)
        {
            var feeders = (await DataContext.Database.SqlQuery<long>(
                $"select count(*) as \"Value\" from pg_trigger t join pg_proc p on p.oid = t.tgfoid where not t.tgisinternal and t.tgenabled <> 'D' and p.prosrc ilike {"%evnt_feed%"}")
                .ToListAsync(cancellationToken)).Single();

            return feeders > 0 ? 0 : 1;
        }
    }
}
