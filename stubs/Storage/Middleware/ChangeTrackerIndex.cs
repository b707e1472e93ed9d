// Stand-in for the host platform's change tracker index (Briraria.Platform.Storage.Middleware): the
// entries that a mutation's data context tracks, found by entity type.
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Platform.Storage.Middleware;

public class ChangeTrackerIndex
{
    private readonly IDbContext _db;

    public ChangeTrackerIndex(IDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// The tracked entries whose entity is a T, in every state.
    /// </summary>
    public IEnumerable<EntityEntry<T>> GetEntityEntries<T>() where T : class
        => _db.ChangeTracker.Entries<T>();
}

public static class ChangeTrackerIndexExtensions
{
    /// <summary>
    /// The index of the entries that the context's data context tracks.
    /// </summary>
    public static ChangeTrackerIndex GetChangeTrackerIndex(this MutationContext context)
        => new(context.Db);
}
