// Stand-in for the host's client of the file exchange gate (Briraria.Platform.Fdulz.Abstractions):
// the folder (gate) where the exchange puts the files and signature files that it hands over, by
// their ids. Here the folder is the configuration's Briraria:Fdulz:Gate, else "fdulz" under the
// system's temporary folder.
using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.Fdulz.Abstractions;

public interface IFdulzClient
{
    /// <summary>
    /// The folder of the gate.
    /// </summary>
    Task<string> GetGateAsync();
}

public class FdulzClient(IConfiguration configuration = null) : IFdulzClient
{
    public Task<string> GetGateAsync() =>
        Task.FromResult(configuration?["Briraria:Fdulz:Gate"] ?? Path.Combine(Path.GetTempPath(), "fdulz"));
}
