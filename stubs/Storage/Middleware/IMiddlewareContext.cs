// Stand-in for the host platform's operation context (Briraria.Platform.Storage.Middleware): the
// user, the data context and the data that the steps of one operation share.
using System.Security.Claims;

namespace Briraria.Platform.Storage.Middleware;

public interface IMiddlewareContext
{
    ClaimsPrincipal User { get; }

    IDictionary<string, object> UserData { get; }

    IDbContext Db { get; }

    CancellationToken CancellationToken { get; }

    CallInfo GetCallInfo();
}

/// <summary>
/// How a query was reached: as a linked collection of an owner loaded by the API, or directly.
/// </summary>
public class CallInfo
{
    public CallInfo(bool isLoadedAsLinked, Type ownerType)
    {
        IsLoadedAsLinked = isLoadedAsLinked;
        OwnerType = ownerType;
    }

    public bool IsLoadedAsLinked { get; }

    public Type OwnerType { get; }

    public bool OwnersIsType<T>() => OwnerType != null && typeof(T).IsAssignableFrom(OwnerType);
}
