// Stand-in for the host platform's caching dependencies (Briraria.Platform.AppCache): what every
// caching service needs to open a database scope and reach the shared LazyCache.
using LazyCache;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.AppCache;

public class BaseCachingServiceDependencies
{
    public BaseCachingServiceDependencies(IServiceScopeFactory serviceScopeFactory, IAppCache lazyCache)
    {
        ServiceScopeFactory = serviceScopeFactory;
        LazyCache = lazyCache;
    }

    public IServiceScopeFactory ServiceScopeFactory { get; }

    public IAppCache LazyCache { get; }
}
