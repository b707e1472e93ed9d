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

    EntityEntry Remove(object entity);

    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}

public static class DbContextExtensions
{
    /// <summary>
    /// The table of the entity class that implements T, as a query of T.
    /// </summary>
    public static IQueryable<T> AsQueryable<T>(this IDbContext context) where T : class
    {
        var set = typeof(DbContext).GetMethod(nameof(DbContext.Set), Type.EmptyTypes)!.MakeGenericMethod(EntityClass<T>(context));
        return (IQueryable<T>)set.Invoke(context, null)!;
    }

    /// <summary>
    /// The rows of the table of the entity class that implements T read by the given SQL (its
    /// values are parameters), as a query of T.
    /// </summary>
    public static IQueryable<T> FromSqlInterpolated<T>(this IDbContext context, FormattableString sql) where T : class
    {
        var type = EntityClass<T>(context);
        var set = typeof(DbContext).GetMethod(nameof(DbContext.Set), Type.EmptyTypes)!.MakeGenericMethod(type).Invoke(context, null)!;
        var fromSql = typeof(RelationalQueryableExtensions).GetMethod(nameof(RelationalQueryableExtensions.FromSqlInterpolated))!.MakeGenericMethod(type);
        return (IQueryable<T>)fromSql.Invoke(null, [set, sql])!;
    }

    /// <summary>
    /// The entity class that implements T; of a hierarchy of such classes (the kinds of a process
    /// task), its root, whose table holds them all.
    /// </summary>
    private static Type EntityClass<T>(IDbContext context)
    {
        var types = context.Model.GetEntityTypes().Select(p => p.ClrType).Where(typeof(T).IsAssignableFrom).ToList();
        return types.Single(p => types.All(p.IsAssignableFrom));
    }
}
