// Stand-in for the host platform's model cache (Briraria.Platform.AppCache): the DbModel of a data
// context, built once.
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Storage;
using LazyCache;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.AppCache;

public class DbModelCachingService<TDbContext>(IServiceScopeFactory serviceScopeFactory, IAppCache lazyCache) where TDbContext : IDbContext
{
    public Task<DbModel> GetOrAddAsync(CancellationToken cancellationToken = default)
        => lazyCache.GetOrAddAsync("DbModel:" + typeof(TDbContext).FullName, () =>
        {
            using var scope = serviceScopeFactory.CreateScope();
            var db = (DbContext)(object)scope.ServiceProvider.GetRequiredService<TDbContext>();
            return Task.FromResult(new DbModel(db.Model));
        });
}
