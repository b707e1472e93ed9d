// Stand-in for the host platform's single-object caching base (Briraria.Platform.AppCache): one
// LazyCache entry, loaded through a context of its own scope and dropped when a row that it was
// built from changes.
using Briraria.Platform.Storage;
using LazyCache;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.AppCache;

public abstract class BaseSingleObjectCachingService<TDbContext, TDbContextCaching, T> : ICachingServiceInvalidator<TDbContext>
    where TDbContext : IDbContext
    where TDbContextCaching : IDbContext
{
    protected readonly IDictionary<string, (string keyField, bool global)> _entityInterfaces;

    protected BaseSingleObjectCachingService(BaseCachingServiceDependencies deps, IDictionary<string, (string keyField, bool global)> entityInterfaces = null)
    {
        ServiceScopeFactory = deps.ServiceScopeFactory;
        LazyCache = deps.LazyCache;
        _entityInterfaces = entityInterfaces ?? new Dictionary<string, (string, bool)>();
    }

    protected IServiceScopeFactory ServiceScopeFactory { get; }

    protected IAppCache LazyCache { get; }

    protected abstract string ServiceName { get; }

    protected abstract Task<T> GetFunc(TDbContextCaching dbContext, CancellationToken cancellationToken);

    /// <summary>
    /// Whether a changed row, by the value of its key field, touches the cached object: null when
    /// it does not.
    /// </summary>
    protected virtual string GetCacheKeySuffix(object value) => string.Empty;

    public Task<T> GetOrAddAsync(CancellationToken cancellationToken = default)
        => LazyCache.GetOrAddAsync(ServiceName, async () =>
        {
            using var scope = ServiceScopeFactory.CreateScope();
            return await GetFunc(scope.ServiceProvider.GetRequiredService<TDbContextCaching>(), cancellationToken);
        });

    public bool TryGetCacheKey(string interfaceName, object value, out string cacheKey)
    {
        cacheKey = _entityInterfaces.ContainsKey(interfaceName) && GetCacheKeySuffix(value) != null ? ServiceName : null;
        return cacheKey != null;
    }
}
