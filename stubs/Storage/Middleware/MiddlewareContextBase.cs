// Stand-in for the host platform's context classes (Briraria.Platform.Storage.Middleware): the base
// context, the mutation context and the query context.
using System.Security.Claims;

namespace Briraria.Platform.Storage.Middleware;

public class MiddlewareContextBase : IMiddlewareContext
{
    private readonly CallInfo _callInfo;

    /// <summary>
    /// A context that carries only its cancellation token (set by the initializer).
    /// </summary>
    public MiddlewareContextBase()
        : this(null, null, null, null, default)
    {
    }

    public MiddlewareContextBase(ClaimsPrincipal user, IDictionary<string, object> userData, IDbContext db, CallInfo callInfo, CancellationToken cancellationToken)
    {
        User = user;
        UserData = userData ?? new Dictionary<string, object>();
        Db = db;
        _callInfo = callInfo;
        CancellationToken = cancellationToken;
    }

    public ClaimsPrincipal User { get; }

    public IDictionary<string, object> UserData { get; }

    public IDbContext Db { get; }

    public IDbContext DataContext => Db;

    public CancellationToken CancellationToken { get; set; }

    public CallInfo GetCallInfo() => _callInfo;
}

public class MutationContext : MiddlewareContextBase
{
    public MutationContext(ClaimsPrincipal user, IDictionary<string, object> userData, IDbContext db, CancellationToken cancellationToken)
        : base(user, userData, db, null, cancellationToken)
    {
    }
}

/// <summary>
/// How the API reads a query: the method that turns Source into Result.
/// </summary>
public enum QueryType
{
    ToListAsync,
    ToArrayAsync,
    FirstAsync,
    FirstOrDefaultAsync,
    LastAsync,
    LastOrDefaultAsync,
    SingleAsync,
    SingleOrDefaultAsync,
}

public class QueryContext<TEntity> : MiddlewareContextBase
{
    public QueryContext(ClaimsPrincipal user, CallInfo callInfo, IDictionary<string, object> userData, IDbContext db, CancellationToken cancellationToken)
        : base(user, userData, db, callInfo, cancellationToken)
    {
    }

    /// <summary>
    /// A query context for the same user, user data, database and call as the given context.
    /// </summary>
    public QueryContext(IMiddlewareContext context)
        : base(context.User, context.UserData, context.Db, context.GetCallInfo(), context.CancellationToken)
    {
    }

    public IQueryable<TEntity> Source { get; set; }

    public QueryType QueryType { get; set; }

    /// <summary>
    /// What reading Source by QueryType gave: a List&lt;TEntity&gt;, an array or one entity.
    /// </summary>
    public object Result { get; set; }
}

public interface IMiddlewareContextFactory
{
    Task<MutationContext> CreateMutationContextAsync(string userId, IDictionary<string, object> userData = null, CancellationToken cancellationToken = default);

    Task<QueryContext<TEntity>> CreateQueryContextAsync<TEntity>(string userId, IDictionary<string, object> userData = null, CancellationToken cancellationToken = default);
}
