/*
 * Keeps one process-wide semaphore whose capacity follows SemMaximumCount in the "Default"
 * ProtocolCfg settings, or 100 when that value is missing or not positive. Each run rereads the
 * setting. When the capacity differs, the run builds a new semaphore and swaps the static
 * reference, which other code reads through Semaphore.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Host.Module.Daemons;
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Delo.Settings.ExtendedProtocol;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Daemons;

public class ExtProtSemReloadDaemon : Daemon
{
    private readonly IAppSettingsService _appSettingsService;
    private const int DefaultCapacity = 100;
    
    /// <summary>
    /// Volatile, so readers of Semaphore see the swapped instance; any code that already fetched
    /// the old instance keeps that one.
    /// </summary>
    private static volatile SemaphoreSlimCapacity _semaphore = new (DefaultCapacity, DefaultCapacity);
    
    internal static SemaphoreSlimCapacity Semaphore => _semaphore;

    public ExtProtSemReloadDaemon(
        DaemonDependencies deps,
        ExtProtSemReloadOptions options,
        IAppSettingsService appSettingsService) : base(deps, options)
    {
        _appSettingsService = appSettingsService;
    }

    protected override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        var semaphoreInitial = _semaphore;
        var maximumCount = DefaultCapacity;
        
        var config = await _appSettingsService.GetAsync<ProtocolCfg>("Default", cancellationToken);
        
        if (config != null && config.SemMaximumCount > 0)
            maximumCount = Convert.ToInt32(config.SemMaximumCount);
        
        if (semaphoreInitial.Capacity == maximumCount)
            return;
        
        var semaphore = new SemaphoreSlimCapacity(maximumCount, maximumCount);
        // Swaps only if the reference is still the one read at the start of this run; otherwise
        // the newer instance stays.
        Interlocked.CompareExchange(ref _semaphore, semaphore, semaphoreInitial);
    }
}
