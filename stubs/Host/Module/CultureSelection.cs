// Stand-in for the host platform's culture contract (Briraria.Platform.Host.Module): the module
// tells the host which culture a request is served in.
using System.Globalization;
using Microsoft.AspNetCore.Http;

namespace Briraria.Platform.Host.Module;

public record CultureResult(CultureInfo Culture, CultureInfo UICulture);

public interface ICultureSelectionService
{
    Task<CultureResult> GetCurrentCultureAsync(HttpContext context, CancellationToken cancellationToken = default);
}
