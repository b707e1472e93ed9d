// Stand-in for the host platform's table cache (Briraria.Platform.Storage.Caching): the whole of a
// small table, read once through a context of its own and kept in the shared cache.
using LazyCache;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.Storage.Caching;

public interface IMemoryCacheService<TDbContext> where TDbContext : IDbContext
{
    Task<IReadOnlyList<T>> GetOrCreateTableAsync<T>(CancellationToken cancellationToken = default) where T : class, IKeyedEntity;
}

public class MemoryCacheService<TDbContext>(IServiceScopeFactory scopeFactory, IAppCache cache) : IMemoryCacheService<TDbContext>
    where TDbContext : IDbContext
{
    public Task<IReadOnlyList<T>> GetOrCreateTableAsync<T>(CancellationToken cancellationToken = default) where T : class, IKeyedEntity
        => cache.GetOrAddAsync($"Table:{typeof(TDbContext).FullName}:{typeof(T).FullName}", async () =>
        {
            await using var scope = scopeFactory.CreateAsyncScope();
            var context = (DbContext)(object)scope.ServiceProvider.GetRequiredService<TDbContext>();
            var entityType = context.Model.GetEntityTypes().Single(p => typeof(T).IsAssignableFrom(p.ClrType)).ClrType;
            var set = (IQueryable<T>)typeof(DbContext).GetMethod(nameof(DbContext.Set), Type.EmptyTypes)!
                .MakeGenericMethod(entityType).Invoke(context, null)!;
            return (IReadOnlyList<T>)await set.AsNoTracking().ToListAsync(cancellationToken);
        });
}
