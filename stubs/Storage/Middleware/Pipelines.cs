// Stand-in for the host platform's operation pipelines (Briraria.Platform.Storage.Middleware): a
// mutation runs the registered IMiddleware<MutationContext> in registration order around the save,
// in one transaction (a nested one in a savepoint of it); a query runs the registered query
// middlewares around reading Source into Result.
using Briraria.Platform.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.Storage.Middleware;

public class MutationPipeline(IEnumerable<IMiddleware<MutationContext>> middlewares)
{
    private const string NestedSavepoint = "nested_mutation";

    /// <summary>
    /// Runs the operation as one transaction of the database, so that a refusal after the save
    /// (a check of the reverse logic) leaves nothing of it; a run inside a transaction already
    /// open (a save of the operation's own, a group of operations) joins it in a savepoint, so
    /// that a failed run is undone alone and the open transaction goes on. Nested runs share the
    /// savepoint's name: each releases its own before it ends, so the name is always the
    /// innermost one's.
    /// </summary>
    public async Task ExecuteAsync(MutationContext context)
    {
        Delegate<MutationContext> next = c => c.Db.SaveChangesAsync(c.CancellationToken);
        foreach (var middleware in middlewares.Reverse())
        {
            var rest = next;
            next = c => middleware.InvokeAsync(c, rest);
        }
        var database = context.Db.Database;
        if (database.CurrentTransaction is { } open)
        {
            await open.CreateSavepointAsync(NestedSavepoint, context.CancellationToken);
            try
            {
                await next(context);
            }
            catch
            {
                await open.RollbackToSavepointAsync(NestedSavepoint, context.CancellationToken);
                throw;
            }
            finally
            {
                await open.ReleaseSavepointAsync(NestedSavepoint, context.CancellationToken);
            }
            return;
        }
        await using var transaction = await database.BeginTransactionAsync(context.CancellationToken);
        await next(context);
        await transaction.CommitAsync(context.CancellationToken);
    }
}

/// <summary>
/// The open generic query middlewares (each an IMiddleware&lt;QueryContext&lt;T&gt;&gt; for its T),
/// in pipeline order.
/// </summary>
public class QueryMiddlewareTypes : List<Type>
{
}

public class QueryPipeline(IServiceProvider serviceProvider, QueryMiddlewareTypes middlewareTypes)
{
    public async Task<object> ExecuteAsync<T>(QueryContext<T> context)
    {
        Delegate<QueryContext<T>> next = async c => c.Result = c.QueryType switch
        {
            QueryType.ToArrayAsync => await c.Source.ToArrayAsync(c.CancellationToken),
            QueryType.FirstAsync => await c.Source.FirstAsync(c.CancellationToken),
            QueryType.FirstOrDefaultAsync => await c.Source.FirstOrDefaultAsync(c.CancellationToken),
            QueryType.LastAsync => await c.Source.LastAsync(c.CancellationToken),
            QueryType.LastOrDefaultAsync => await c.Source.LastOrDefaultAsync(c.CancellationToken),
            QueryType.SingleAsync => await c.Source.SingleAsync(c.CancellationToken),
            QueryType.SingleOrDefaultAsync => await c.Source.SingleOrDefaultAsync(c.CancellationToken),
            _ => await c.Source.ToListAsync(c.CancellationToken),
        };
        foreach (var type in Enumerable.Reverse(middlewareTypes))
        {
            var middleware = (IMiddleware<QueryContext<T>>)ActivatorUtilities.CreateInstance(serviceProvider, type.MakeGenericType(typeof(T)));
            var rest = next;
            next = c => middleware.InvokeAsync(c, rest);
        }
        await next(context);
        return context.Result;
    }
}

public static class PipelineServiceCollectionExtensions
{
    public static IServiceCollection AddQueryMiddleware(this IServiceCollection services, Type openGenericMiddleware)
    {
        var types = (QueryMiddlewareTypes)services.FirstOrDefault(d => d.ServiceType == typeof(QueryMiddlewareTypes))?.ImplementationInstance;
        if (types == null)
            services.AddSingleton(types = new QueryMiddlewareTypes());
        types.Add(openGenericMiddleware);
        return services;
    }
}

public static class MutationPipelineExtensions
{
    /// <summary>
    /// Saves the context's changes through a new run of the mutation pipeline (fresh middlewares).
    /// </summary>
    public static Task SaveChangesAsync(this IDbContext db, IServiceProvider serviceProvider, MutationContext context)
        => ActivatorUtilities.CreateInstance<MutationPipeline>(serviceProvider).ExecuteAsync(context);
}

public static class QueryPipelineExtensions
{
    /// <summary>
    /// Reads the query as a list through a run of the query pipeline with the given context.
    /// </summary>
    public static async Task<List<T>> ToListAsync<T>(this IQueryable<T> query, IServiceProvider serviceProvider, QueryContext<T> context)
    {
        context.Source = query;
        context.QueryType = QueryType.ToListAsync;
        var pipeline = new QueryPipeline(serviceProvider, serviceProvider.GetService<QueryMiddlewareTypes>() ?? new QueryMiddlewareTypes());
        var result = await pipeline.ExecuteAsync(context);
        return result as List<T> ?? ((System.Collections.IEnumerable)result).Cast<T>().ToList();
    }
}
