/*
 * Returns the application-name claim from the first authenticated identity. It returns null when
 * the user is null, when no identity is authenticated, or when that first authenticated identity
 * lacks the claim; later identities are not checked.
 */
using System.Linq;
using System.Security.Claims;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static class ClaimsPrincipalExtensions
    {
        public static string GetApp(this ClaimsPrincipal user)
        {
            foreach (var identity in user?.Identities ?? new ClaimsIdentity[0])
            {
                if (identity.IsAuthenticated)
                    return identity.Claims?.FirstOrDefault(p => p.Type == "http://schemas.briraria.ru/platform/identity/claims/eosappname")?.Value;
            }
            return null;
        }
    }
}
