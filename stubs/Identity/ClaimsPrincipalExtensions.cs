// Stand-in for the host platform's identity extensions (Briraria.Platform.Identity.Auth.Module.Extensions):
// the user id that the sign-in put into the principal.
using System.Security.Claims;

namespace Briraria.Platform.Identity.Auth.Module.Extensions;

public static class ClaimsPrincipalExtensions
{
    public static string GetUserIdRegular(this ClaimsPrincipal user) => user?.FindFirst(ClaimTypes.NameIdentifier)?.Value;
}
