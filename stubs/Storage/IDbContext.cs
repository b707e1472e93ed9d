// Stand-in for the host platform's IDbContext (Briraria.Platform.Storage): the EF Core context
// surface that the module calls.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Briraria.Platform.Storage;

public interface IDbContext : IDisposable, IAsyncDisposable
{
    ChangeTracker ChangeTracker { get; }

    DatabaseFacade Database { get; }

    IModel Model { get; }

    EntityEntry Entry(object entity);

    EntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class;

    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}

public static class DbContextExtensions
{
    /// <summary>
    /// The table of the entity class that implements T, as a query of T.
    /// </summary>
    public static IQueryable<T> AsQueryable<T>(this IDbContext context) where T : class
    {
        var type = context.Model.GetEntityTypes().Select(p => p.ClrType).Single(typeof(T).IsAssignableFrom);
        var set = typeof(DbContext).GetMethod(nameof(DbContext.Set), Type.EmptyTypes)!.MakeGenericMethod(type);
        return (IQueryable<T>)set.Invoke(context, null)!;
    }
}
