using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Поведение BpmFunctions в делопроизводстве
    /// </summary>
    internal class BpmFunctionsOverrideDelo : IBpmFunctionsOverride
    {
        /// <inheritdoc />
        public Task<bool> IsBpmInstanceLaunchedAsync(long isnPrj, CancellationToken cancellationToken = default)
        {
            // В делопроизводстве этот механизм не работает
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        public Task ReplaceRoleExecAsync(EntityEntry entry, CancellationToken cancellationToken = default)
        {
            // Кода в делопроизводстве нет
            return Task.CompletedTask;
        }
    }
}
