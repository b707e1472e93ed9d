// Stand-in for the host platform's key-list queries (Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations):
// a list of keys as a query of the database that other queries join, and the row of such a join.
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;

public static class TvpExtensions
{
    /// <summary>
    /// The keys as rows of KeyRecord, sent to PostgreSQL as one array parameter.
    /// </summary>
    public static IQueryable<KeyRecord<T>> AsQueryable<T>(this IEnumerable<T> keys, IDbContext db)
        => db.Database.SqlQueryRaw<T>("SELECT unnest({0}) AS \"Value\"", keys.ToArray())
            .Select(p => new KeyRecord<T> { Item1 = p });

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
