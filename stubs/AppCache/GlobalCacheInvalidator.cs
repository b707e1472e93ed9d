// Stand-in for the host platform's global cache invalidator (Briraria.Platform.AppCache): drops
// every entry of the shared cache (here the one memory cache behind LazyCache) when what changed
// cannot be told.
using Briraria.Platform.Storage;
using Microsoft.Extensions.Caching.Memory;

namespace Briraria.Platform.AppCache;

public interface IGlobalCacheInvalidator
{
    void Invalidate<TDbContext, TDbContextCaching>()
        where TDbContext : IDbContext
        where TDbContextCaching : IDbContext;
}

public class GlobalCacheInvalidator(SharedMemoryCache memoryCache) : IGlobalCacheInvalidator
{
    public void Invalidate<TDbContext, TDbContextCaching>()
        where TDbContext : IDbContext
        where TDbContextCaching : IDbContext
        => memoryCache.Cache.Compact(1.0);
}

/// <summary>
/// The memory cache that the shared LazyCache keeps its entries in.
/// </summary>
public class SharedMemoryCache
{
    public MemoryCache Cache { get; } = new(new MemoryCacheOptions());
}
