/*
 * Reads the maximum failed access attempts asynchronously and returns it as a long.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services
{
    public interface ISystemIdentityCfgDelo
    {
        Task<long> MaxFailedAccessAttemptsAsync(CancellationToken cancellationToken = default);
    }
}
