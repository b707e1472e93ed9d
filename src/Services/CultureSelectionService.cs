/*
 * Chooses a request's culture: when the HTTP context has a user who resolves through the user
 * cache, the language comes from that user's parameters; otherwise it comes from the cached system
 * parameter "LANGUAGE". A null language becomes an empty string, which CultureInfo reads as the
 * invariant culture.
 */
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.Host.Module;
using Microsoft.AspNetCore.Http;

namespace Briraria.Delo.Platform.Storage.Services;

public class CultureSelectionService : ICultureSelectionService
{
    private readonly UserCachingService _userService;
    private readonly SysParmsCachingService _sysParmsCachingService;

    public CultureSelectionService(UserCachingService userService, SysParmsCachingService sysParmsCachingService)
    {
        _userService = userService;
        _sysParmsCachingService = sysParmsCachingService;
    }

    private async Task<string> GetLanguageFromSysParmsAsync(CancellationToken cancellationToken = default)
    {
        var sysParms = await _sysParmsCachingService.GetOrAddAsync(cancellationToken);
        return sysParms.GetValue("LANGUAGE");
    }

    public async Task<CultureResult> GetCurrentCultureAsync(HttpContext context, CancellationToken cancellationToken = default)
    {
        string language;
        // The property pattern also fails for a null context, so a missing context falls back to
        // the system language.
        if (context is {User: not null})
        {
            var currentUser = await _userService.GetUserAsync(context.User!, cancellationToken);

            if (currentUser is not null)
            {
                // Получаем язык из UserParms пользователя
                language = currentUser.UserParms.Language();
            }
            else
            {
                // A principal with no matching cached user gets the system-wide language.
                language = await GetLanguageFromSysParmsAsync(cancellationToken);
            }
        }
        else
        {
            language = await GetLanguageFromSysParmsAsync(cancellationToken);
        }
        language ??= "";
        // Both parts of the result are built from the same language.
        return new CultureResult(new CultureInfo(language), new CultureInfo(language));
    }
}
