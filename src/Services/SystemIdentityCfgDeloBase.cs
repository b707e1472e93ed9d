/*
 * Supplies a fixed limit of 15 failed access attempts, with no database read, and ignores the
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services
{
	internal class SystemIdentityCfgDeloBase : ISystemIdentityCfgDelo
	{
		public Task<long> MaxFailedAccessAttemptsAsync(CancellationToken cancellationToken = default)
		{
			return Task.FromResult(15L);
		}
	}
}
