// Stand-in for the host platform's single-row read through the query pipeline
// (Briraria.Platform.Storage.Middleware): SingleOrDefaultAsync beside ToListAsync.
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.Storage.Middleware;

public static class QueryPipelineSingleExtensions
{
    /// <summary>
    /// The query's only row (default when none) read through a run of the query pipeline with the
    /// given context.
    /// </summary>
    public static async Task<T> SingleOrDefaultAsync<T>(this IQueryable<T> query, IServiceProvider serviceProvider, QueryContext<T> context)
    {
        context.Source = query;
        context.QueryType = QueryType.SingleOrDefaultAsync;
        var pipeline = new QueryPipeline(serviceProvider, serviceProvider.GetService<QueryMiddlewareTypes>() ?? new QueryMiddlewareTypes());
        return (T)await pipeline.ExecuteAsync(context);
    }
}
