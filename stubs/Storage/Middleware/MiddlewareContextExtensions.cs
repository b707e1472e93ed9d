// Stand-in for the host platform's context extensions (Briraria.Platform.Storage.Middleware): the
// switch that turns rights checks off for one operation, and the database of a context for raw SQL.
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Briraria.Platform.Storage.Middleware;

public static class MiddlewareContextExtensions
{
    public const string VerifyRightsKey = "Briraria.Platform:VERIFY_RIGHTS";

    public static bool? GetVerifyRights(this IMiddlewareContext context)
        => context.UserData.TryGetValue(VerifyRightsKey, out var value) ? value as bool? : null;

    public static void SetVerifyRights(this IMiddlewareContext context, bool verifyRights)
        => context.UserData[VerifyRightsKey] = verifyRights;

    public static DatabaseFacade GetObjectContext(this IDbContext db) => db.Database;
}
