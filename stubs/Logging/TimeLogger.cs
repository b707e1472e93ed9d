// Stand-in for the host platform's TimeLogger (Briraria.Platform.Logging): a logger that writes a
// message under its code.
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Logging;

public class TimeLogger<T>(ILogger<T> logger)
{
    public void LogWarning(string code, string message) => logger.LogWarning("{Code}: {Message}", code, message);
}
