// Stand-in for the host platform's context extensions (Briraria.Platform.Storage.Middleware): the
// switch that turns rights checks off for one operation, the database of a context for raw SQL, and
// the blob handles registered with an operation.
using Briraria.Platform.Storage.Blob;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Briraria.Platform.Storage.Middleware;

public static class MiddlewareContextExtensions
{
    public const string VerifyRightsKey = "Briraria.Platform:VERIFY_RIGHTS";

    public static bool? GetVerifyRights(this IMiddlewareContext context)
        => context.UserData.TryGetValue(VerifyRightsKey, out var value) ? value as bool? : null;

    public static void SetVerifyRights(this IMiddlewareContext context, bool verifyRights)
        => context.UserData[VerifyRightsKey] = verifyRights;

    /// <summary>
    /// A new context of the same user and database for a save of its own; its data starts as a
    /// copy of this one's, so switches set on it stay on it.
    /// </summary>
    public static MutationContext CreateMutationContext(this MiddlewareContextBase context)
        => new(context.User, new Dictionary<string, object>(context.UserData), context.Db, context.CancellationToken);

    public static DatabaseFacade GetObjectContext(this IDbContext db) => db.Database;

    public const string HandlesKey = "Briraria.Platform:Handles";

    /// <summary>
    /// The blob handles registered with the operation (a copy), empty when there are none.
    /// </summary>
    public static IReadOnlyList<Handle> GetHandles(this IMiddlewareContext context)
        => context.UserData.TryGetValue(HandlesKey, out var value) && value is List<Handle> handles
            ? handles.ToList()
            : new List<Handle>();

    /// <summary>
    /// Registers a blob handle with the operation; the same handle is kept once.
    /// </summary>
    public static void AddHandle(this IMiddlewareContext context, Handle handle)
    {
        if (!context.UserData.TryGetValue(HandlesKey, out var value) || value is not List<Handle> handles)
        {
            handles = new List<Handle>();
            context.UserData[HandlesKey] = handles;
        }

        if (!handles.Contains(handle))
        {
            handles.Add(handle);
        }
    }
}
