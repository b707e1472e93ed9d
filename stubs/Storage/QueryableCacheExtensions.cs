// Stand-in for the host platform's reading of a query into a cached list (Briraria.Platform.Storage):
// the rows are read without tracking, since a cached list outlives the context that read it.
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Storage;

public static class QueryableCacheExtensions
{
    /// <summary>
    /// Reads the query into a list meant to be kept in a cache: untracked, so that the context
    /// neither holds nor changes the cached rows.
    /// </summary>
    public static Task<List<T>> ToListFromCacheAsync<T>(this IQueryable<T> query, CancellationToken cancellationToken = default) where T : class
        => query.AsNoTracking().ToListAsync(cancellationToken);
}
