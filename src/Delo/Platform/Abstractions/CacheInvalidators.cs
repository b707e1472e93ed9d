using System.Threading.Tasks;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Abstractions
{
    /// <summary>
    /// A cache of its own that a module drops whole when the cache invalidation daemon cannot tell
    /// what changed (reason: "no_feeds" at the start, "check_feed_works" when the database's event
    /// feed does not work, "mode_without_evnt" when changes were made without events).
    /// </summary>
    public interface IGlobalDeloCacheInvalidator
    {
        Task InvalidateAsync(string reason);
    }

    /// <summary>
    /// A cache of its own, kept per row, that drops what a changed row touches; the row is given as
    /// an entity holding only its key.
    /// </summary>
    public interface ITableCacheInvalidator
    {
        Task InvalidateAsync(IKeyedEntity entity);
    }
}
