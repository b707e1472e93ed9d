// Stand-in for the host platform's cache invalidation contract (Briraria.Platform.AppCache): a
// caching service tells which cache entry a changed row of an entity interface belongs to.
using Briraria.Platform.Storage;

namespace Briraria.Platform.AppCache;

public interface ICachingServiceInvalidator<TDbContext> where TDbContext : IDbContext
{
    bool TryGetCacheKey(string interfaceName, object value, out string cacheKey);
}
