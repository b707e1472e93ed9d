// Stand-in for the host's handling of an API call (ASP.NET Core): the call's HttpContext, whose User
// is the principal that the sign-in gave the caller (the user id as its NameIdentifier), is the
// current one (IHttpContextAccessor) while the operations of the call run. The call comes from this
// machine.
using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform;

public static class HostRequest
{
    /// <summary>
    /// Makes a call of the user the current one for the rest of the caller's flow.
    /// </summary>
    public static void BeginRequest(this IServiceProvider services, string userId)
    {
        var httpContext = new DefaultHttpContext
        {
            User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, userId)], "Host")),
        };
        httpContext.Connection.RemoteIpAddress = IPAddress.Loopback;
        services.GetRequiredService<IHttpContextAccessor>().HttpContext = httpContext;
    }
}
