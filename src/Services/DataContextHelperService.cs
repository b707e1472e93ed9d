using System.Security.Claims;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Storage.Caching;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// The scoped helper of one operation: its data context, user and context, and the lookups that
    /// the business logic shares.
    /// </summary>
    public partial class DataContextHelperService
    {
        public DataContextHelperService(IServiceProvider serviceProvider, IDataContext dataContext)
        {
            ServiceProvider = serviceProvider;
            DataContext = dataContext;
        }

        public IServiceProvider ServiceProvider { get; }

        public IDataContext DataContext { get; }

        public IMiddlewareContext Context { get; private set; }

        public DeloContext DeloContext { get; private set; }

        public User User => DeloContext?.User;

        public IMemoryCacheService<IDataContext> Cache => ServiceProvider.GetRequiredService<IMemoryCacheService<IDataContext>>();

        public BrirariaObjectCachingService BrirariaObjectCachingService => ServiceProvider.GetRequiredService<BrirariaObjectCachingService>();

        public DbModelCachingService<IDataContext> DbModelCachingService => ServiceProvider.GetRequiredService<DbModelCachingService<IDataContext>>();

        public Task<DbModel> GetDbModelAsync(CancellationToken cancellationToken = default) => DbModelCachingService.GetOrAddAsync(cancellationToken);

        /// <summary>
        /// The web session of the operation's user (its Sid claim), when it has one.
        /// </summary>
        public string GetBrirariaSessionId() => Context?.User?.FindFirst(ClaimTypes.Sid)?.Value;

        /// <summary>
        /// Binds the helper to the operation that is running.
        /// </summary>
        public void Init(IMiddlewareContext context)
        {
            Context = context;
            DeloContext = context.GetDeloContext();
        }
    }
}
