// Stand-in for the host platform's keyed caching base (Briraria.Platform.AppCache): one LazyCache
// entry per key, loaded through a context of its own scope, and found again by the rows that
// change it, directly by the key or through an alternative key that the service remembered.
using Briraria.Platform.Storage;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.AppCache;

public abstract class BaseMultiObjectCachingService<TDbContext, TDbContextCaching, T, TKey> : ICachingServiceInvalidator<TDbContext>
    where TDbContext : IDbContext
    where TDbContextCaching : IDbContext
{
    protected readonly IDictionary<string, (string entityDbSet, bool lessAsFull)> _entityInterfaces;

    [Obsolete("Используйте конструктор с передачей BaseCachingServiceDependencies")]
    protected BaseMultiObjectCachingService(IServiceScopeFactory serviceScopeFactory, IAppCache lazyCache, IDictionary<string, (string entityDbSet, bool lessAsFull)> entityInterfaces = null)
    {
        ServiceScopeFactory = serviceScopeFactory;
        LazyCache = lazyCache;
        _entityInterfaces = entityInterfaces ?? new Dictionary<string, (string, bool)>();
    }

    protected BaseMultiObjectCachingService(BaseCachingServiceDependencies deps, IDictionary<string, (string entityDbSet, bool lessAsFull)> entityInterfaces = null)
#pragma warning disable CS0618
        : this(deps.ServiceScopeFactory, deps.LazyCache, entityInterfaces)
#pragma warning restore CS0618
    {
    }

    protected IServiceScopeFactory ServiceScopeFactory { get; }

    protected IAppCache LazyCache { get; }

    protected abstract string ServiceName { get; }

    protected virtual TimeSpan DefaultSlidingExpiration => TimeSpan.FromMinutes(20);

    protected MemoryCacheEntryOptions AltCacheKeyPolicy => new() { SlidingExpiration = DefaultSlidingExpiration };

    protected abstract Task<T> GetFunc(TDbContextCaching dbContext, TKey key, CancellationToken cancellationToken);

    protected string GetCacheKey(TKey key = default, object altKey = null)
        => altKey == null ? $"{ServiceName}:{key}" : $"{ServiceName}:alt:{altKey}";

    public Task<T> GetOrAddAsync(TKey key, CancellationToken cancellationToken = default)
        => LazyCache.GetOrAddAsync(GetCacheKey(key), async () =>
        {
            using var scope = ServiceScopeFactory.CreateScope();
            return await GetFunc(scope.ServiceProvider.GetRequiredService<TDbContextCaching>(), key, cancellationToken);
        }, AltCacheKeyPolicy);

    /// <summary>
    /// Remembers that an alternative key leads to the key.
    /// </summary>
    protected void AddAltCacheKey(object altKey, TKey key)
        => LazyCache.Add("##" + GetCacheKey(altKey: altKey), key, AltCacheKeyPolicy);

    public bool TryGetCacheKey(string interfaceName, object value, out string cacheKey)
    {
        cacheKey = null;
        if (!_entityInterfaces.TryGetValue(interfaceName, out var entity) || value == null)
            return false;
        if (entity.lessAsFull)
        {
            // The column holds an alternative key: the entry is found through AddAltCacheKey.
            if (!LazyCache.TryGetValue<TKey>("##" + GetCacheKey(altKey: value), out var mainKey))
                return false;
            cacheKey = GetCacheKey(mainKey);
            return true;
        }
        var key = typeof(TKey) == typeof(string) ? value.ToString() : Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(TKey)) ?? typeof(TKey));
        cacheKey = GetCacheKey((TKey)key);
        return true;
    }
}
