/*
 * Keeps a per-session set of visited document and project ids and uses it to widen access: a
 * document is also reachable when a transparent reference link points to it from a visited node.
 * The session id comes from DataContextHelperService as a string and is parsed to a long. The
 * visited set comes from the data context's visited list when NullableAny reports items, and
 * otherwise from IVisitStoreCache for that session. DocRcQueryAndVisitedNodes builds a filter for
 * document queries, and IsNodeAllowedAsync checks a single id. AddToCache records ids taken from
 * executed query results, so later checks in the same session see them.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Logging;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Briraria.Delo.Platform.Storage.Services;

/// <summary>
/// Идентификатор узлов, которые можно увидеть по ссылкам
/// </summary>
public class RefLinkVisitedNodesHelperService
{
    private readonly IDataContext _dataContext;
    private readonly DataContextHelperService _dataContextHelper;
    /// <summary>
    /// Per-session store of visited ids. RememberVisited writes to it, and it is read whenever the
    /// context carries no visited list.
    /// </summary>
    private readonly IVisitStoreCache _visitStoreCache;
    private readonly TimeLogger<RefLinkVisitedNodesHelperService> _logger;

    public RefLinkVisitedNodesHelperService(DataContextHelperService dataContextHelper,
        IVisitStoreCache visitStoreCache,
        IDataContext dataContext,
        TimeLogger<RefLinkVisitedNodesHelperService> logger)
    {
        _visitStoreCache = visitStoreCache;
        _dataContextHelper = dataContextHelper;
        _dataContext = dataContext;
        _logger = logger;
    }

    /// <summary>
    /// Исходные документы для запроса
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    internal Expression<Func<IDocRc, bool>> DocRcQueryAndVisitedNodes(long userId)
    {
        var sessionId = _dataContextHelper.GetBrirariaSessionId();
        // Without a session the method returns a null expression, not a predicate that rejects
        // every document.
        if (string.IsNullOrWhiteSpace(sessionId))
        {
            _logger.LogWarning("RefLinkVisitedNodesHelperService.DocRcQueryAndVisitedNodes.Warning",
            "Не передан идентификатор сессии в запрос DocRcQueryAndVisitedNodes.");
            return null;
        }

        // The session id must be numeric. long.Parse throws FormatException or OverflowException
        // otherwise.
        long session = long.Parse(sessionId);
        var visitedList = _dataContextHelper.Context.GetVisitedList();
        HashSet<long> visitedNodes;
        // The visited list on the context takes priority. The cache is consulted only when
        // NullableAny finds nothing in it.
        if (visitedList.NullableAny())
        {
            visitedNodes = visitedList;
        }
        else
        {
            visitedNodes = _visitStoreCache.GetVisited(session);
        }

        // With no visited nodes, the only route to a document is the user's own read view.
        if (visitedNodes.IsNullOrEmpty())
        {

            return d => _dataContext.DocRcReadViews.Any(
                v => v.IsnLclassif == userId &&
                    v.IsnDoc == d.IsnDoc);
        }

        // Turns the in-memory id set into a queryable, so it can be used inside the translated
        // query. Each id is read through Item1.
        var query = visitedNodes.AsQueryable(_dataContext);
        return d => _dataContext.RefLinks
                    .Any(
                    rl => rl.Transparent == 1 &&
                        rl.IsnLinkedDoc == d.IsnDoc &&
                        rl.KindLinkedDoc == d.KindDoc &&
                        query.Any(q => q.Item1 == rl.IsnRefDoc)) &&
        _dataContext.UserDocgroupAccesses
                    .Where(udaj => udaj.IsnLclassif == userId &&
                        EF.Functions.Like(d.DueDocgroup, udaj.Due + "%"))
                    .Join(_dataContext.UserSecurs.Where(
                        usj => usj.IsnLclassif == userId &&
                            usj.Securlevel == d.Securlevel),
                        udaj => udaj.IsnLclassif,
                        usj => usj.IsnLclassif,
                        (udaj, usj) => udaj)
                    .OrderByDescending(p => p.Due.Length)
                    .FirstOrDefault()
                    .Allowed == 1 ||
            _dataContext.DocRcReadViews.Any(
                v => v.IsnLclassif == userId &&
                    v.IsnDoc == d.IsnDoc);
    }

    /// <summary>
    /// Проверяет входит ли узел в множество доступных. Вычисления для DocRcs должны быть учтены в пункте 'Исходные документы',
    /// чтобы исключить пересечение множеств.
    /// </summary>
    /// <param name="isnDoc"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<bool> IsNodeAllowedAsync(long isnDoc, CancellationToken cancellationToken = default)
    {
        var sessionId = _dataContextHelper.GetBrirariaSessionId();
        var context = _dataContextHelper.Context;
        // A missing session means nothing has been visited, so no node is allowed.
        if (string.IsNullOrWhiteSpace(sessionId))
        {
            return false;
        }
        long session = long.Parse(sessionId);
        var visitedList = _dataContextHelper.Context.GetVisitedList();
        HashSet<long> visitedNodes;
        if (visitedList.NullableAny())
        {
            visitedNodes = visitedList;
        }
        else
        {
            visitedNodes = _visitStoreCache.GetVisited(session);
        }
        if (visitedNodes.IsNullOrEmpty())
        {
            return false;
        }
        // An id that is already in the visited set is allowed without a database query.
        if (visitedNodes.Contains(isnDoc))
        {
            return true;
        }
        var query = visitedNodes.AsQueryable(_dataContext);

        // Otherwise the id is allowed if any transparent link from a visited node targets it.
        // Unlike the predicate, this check matches neither the document kind nor the group and
        // security access.
        return await _dataContext.RefLinks.Where(
            rl => rl.IsnLinkedDoc == isnDoc &&
                rl.Transparent == 1 &&
                query.Any(q => q.Item1 == rl.IsnRefDoc))
            .AnyAsync(cancellationToken);
    }

    /// <summary>
    /// Запоминает узлы из результата запроса как посещённые
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="context"></param>
    public void AddToCache<T>(QueryContext<T> context)
    {
        // Single-result query types record their one result. List and array results record each
        // element. Any other query type records nothing.
        switch (context.QueryType)
        {
            case QueryType.FirstAsync:
                // The pattern match succeeds only for a non-null result of type T.
                if (context.Result is T first)
                {
                    AddToCache(first);
                }
                break;
            case QueryType.FirstOrDefaultAsync:
                if (context.Result is T firstOrDefault)
                {
                    if (firstOrDefault != null)
                    {
                        AddToCache(firstOrDefault);
                    }
                }
                break;
            case QueryType.LastAsync:
                if (context.Result is T last)
                {
                    AddToCache(last);
                }
                break;
            case QueryType.LastOrDefaultAsync:
                if (context.Result is T lastOrDefault)
                {
                    if (lastOrDefault != null)
                    {
                        AddToCache(lastOrDefault);
                    }
                }
                break;
            case QueryType.SingleAsync:
                if (context.Result is T single)
                {
                    AddToCache(single);
                }
                break;
            case QueryType.SingleOrDefaultAsync:
                if (context.Result is T singleOrDefault)
                {
                    if (singleOrDefault != null)
                    {
                        AddToCache(singleOrDefault);
                    }
                }
                break;
            case QueryType.ToListAsync:
                if (context.Result is List<T> list)
                {
                    if (list.Any())
                    {
                        foreach (var item in list)
                        {
                            AddToCache(item);
                        }
                    }
                }
                else
                {
                    // When the query was a join with a key record, the result holds plain objects.
                    // Only JoinResult<KeyRecord<long>, T> items count, and their Right side is
                    // recorded.
                    if (context.Result is List<object> join && join.Any())
                    {
                        foreach (var item in join)
                        {
                            if (item is JoinResult<KeyRecord<long>, T> joinResult)
                            {
                                AddToCache(joinResult.Right);
                            }
                        }
                    }
                }
                break;
            case QueryType.ToArrayAsync:
                if (context.Result is T[] array)
                {
                    if (array.Any())
                    {
                        foreach (var item in array)
                        {
                            AddToCache(item);
                        }
                    }
                }
                else
                {
                    // The array counterpart of the join case above: from matching join items, only
                    // the Right side is recorded.
                    if (context.Result is object[] joined && joined.Any())
                    {
                        foreach (var item in joined)
                        {
                            if (item is JoinResult<KeyRecord<long>, T> joinResult)
                            {
                                AddToCache(joinResult.Right);
                            }
                        }
                    }
                }
                break;
            default:
                break;
        }
    }

    private void AddToCache(long isnDoc)
    {
        var sessionId = _dataContextHelper.GetBrirariaSessionId();
        // Without a session id, the visit is dropped silently instead of failing.
        if (string.IsNullOrWhiteSpace(sessionId))
        {
            return;
        }
        AddWithDefaultPolicy(isnDoc, sessionId);
    }

    private void AddWithDefaultPolicy(long isnDoc, string sessionId)
    {
        // Parsed the same way as when reading, so writes and reads use the same session key.
        long session = long.Parse(sessionId);
        _visitStoreCache.RememberVisited(session, isnDoc);

    }

    public void AddToCache(IDocRc docRc)
    {
        // IsnDoc must have a value. Calling .Value on a null IsnDoc throws
        // InvalidOperationException.
        AddToCache(docRc.IsnDoc!.Value);
    }

    public void AddToCache(IPrjRc prjRc)
    {
        // Project ids go into the same visited set as document ids.
        AddToCache(prjRc.IsnPrj!.Value);
    }

    /// <summary>
    /// Запоминает документ или проект как посещённый узел
    /// </summary>
    /// <param name="obj"></param>
    private void AddToCache<T>(T obj)
    {
        // Dispatches on the runtime type. An object that is neither a document nor a project is
        // ignored.
        if (obj is IDocRc docRc)
        {
            AddToCache(docRc);
            return;
        }
        if (obj is IPrjRc projectRc)
        {
            AddToCache(projectRc);
            return;
        }
    }
}
