// Stand-in for the host platform's query extensions (Briraria.Platform.Storage.Extensions).
namespace Briraria.Platform.Storage.Extensions;

public static class QueryableExtensions
{
    /// <summary>
    /// Changes a query before the API pages it; the stand-in pipeline pages nothing, so the change
    /// applies to the query as it is.
    /// </summary>
    public static IQueryable<T> ModifyQueryInsidePaging<T>(this IQueryable<T> query, Func<IQueryable<T>, IQueryable<T>> modify)
        => modify(query);
}
