// Stand-in for the host platform's key-list queries (Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations):
// a list of keys as a query of the database that other queries join, and the row of such a join.
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;

public static class TvpExtensions
{
    /// <summary>
    /// The keys as rows of KeyRecord, sent to PostgreSQL as one array parameter. The rows are read
    /// as KeyRecord itself (its column Item1), not as scalars projected into it: EF Core cannot
    /// join a table to a projected scalar query, but joins this one.
    /// </summary>
    public static IQueryable<KeyRecord<T>> AsQueryable<T>(this IEnumerable<T> keys, IDbContext db)
        => db.Database.SqlQueryRaw<KeyRecord<T>>("SELECT unnest({0}) AS \"Item1\"", new object[] { keys.ToArray() });

    /// <summary>
    /// Key records already built by the caller, as a query of the database (the same array
    /// parameter as above).
    /// </summary>
    public static IQueryable<KeyRecord<T>> AsQueryable<T>(this IDbContext db, IEnumerable<KeyRecord<T>> keys)
        => keys.Select(p => p.Item1).AsQueryable(db);
}

public class JoinResult<TLeft, TRight>
{
    public TLeft Left { get; set; }

    public TRight Right { get; set; }
}
