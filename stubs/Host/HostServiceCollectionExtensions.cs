// Stand-in for the host platform's own registrations (Briraria.Platform): what the host gives every
// module: the pipelines, the shared cache, the model and table caches, the licence checker, the database clock, the settings and the shared
// connection holder, logging and the daemons' dependencies, the blob API, the search indexer, the file exchange gate and the global cache invalidator.
using System.Data.Common;
using Briraria.Platform.AppCache;
using Briraria.Platform.AppSettings;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.Fdulz.Abstractions;
using Briraria.Platform.Host.Module.Daemons;
using Briraria.Platform.Licensing.Abstractions;
using Briraria.Platform.Logging;
using Briraria.Platform.Search.Indexer.Services.Components;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Caching;
using Briraria.Platform.Storage.Middleware;
using LazyCache;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform;

public static class HostServiceCollectionExtensions
{
    public static IServiceCollection AddStorageHost(this IServiceCollection services)
    {
        var sharedMemoryCache = new SharedMemoryCache();
        services.AddSingleton(sharedMemoryCache);
        services.AddSingleton<IAppCache>(new CachingService(new LazyCache.Providers.MemoryCacheProvider(sharedMemoryCache.Cache)));
        services.AddSingleton<IGlobalCacheInvalidator, GlobalCacheInvalidator>();
        services.AddSingleton<BaseCachingServiceDependencies>();
        services.AddSingleton(typeof(DbModelCachingService<>));
        services.AddSingleton(typeof(IMemoryCacheService<>), typeof(MemoryCacheService<>));
        services.AddSingleton<ILicenseComplianceChecker, LicenseComplianceChecker>();
        services.AddSingleton<IDbDateTime, DbDateTime.DbDateTime>();
        services.AddSingleton<IAppSettingsService, AppSettingsService>();
        services.AddScoped<Reference<DbConnection>>();
        services.AddLogging();
        services.AddSingleton(typeof(TimeLogger<>));
        services.AddSingleton<DaemonDependencies>();
        services.AddSingleton<IBlobApi, BlobApi>();
        services.AddSingleton<IHandleStreamAccessor, HandleStreamAccessor>();
        services.AddSingleton<IPushObjectToIndexService, PushObjectToIndexService>();
        services.AddSingleton<IFdulzClient, FdulzClient>();
        services.AddScoped<MutationPipeline>();
        services.AddScoped<QueryPipeline>();
        if (!services.Any(d => d.ServiceType == typeof(QueryMiddlewareTypes)))
            services.AddSingleton(new QueryMiddlewareTypes());
        return services;
    }
}
