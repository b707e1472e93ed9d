// Stand-in for the host platform's daemons (Briraria.Platform.Host.Module.Daemons): a module's
// repeating background job, started with the host unless it is manual. Each pass runs ExecuteAsync,
// then waits RepeatDelay (read after the pass, so a pass may change it) or ErrorDelay after a failure.
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Host.Module.Daemons;

public enum DaemonRunType
{
    RepeatDelay,
    Iterate,
    /// <summary>
    /// Run by the host apart from the requests; here as RepeatDelay.
    /// </summary>
    OutOfProc
}

public class DaemonOptions
{
    public DaemonRunType RunType { get; set; }

    public TimeSpan RepeatDelay { get; set; }

    public TimeSpan ErrorDelay { get; set; }

    public bool Manual { get; set; }
}

public class DaemonDependencies(ILoggerFactory loggerFactory)
{
    public ILoggerFactory LoggerFactory { get; } = loggerFactory;
}

public abstract class Daemon : IHostedService
{
    private readonly ILogger _logger;
    private CancellationTokenSource _stopping;
    private Task _running = Task.CompletedTask;

    protected Daemon(DaemonDependencies deps, DaemonOptions options)
    {
        _logger = deps.LoggerFactory.CreateLogger(GetType());
        Options = options;
    }

    public DaemonOptions Options { get; }

    protected abstract Task ExecuteAsync(CancellationToken cancellationToken);

    public Task StartAsync(CancellationToken cancellationToken)
    {
        if (!Options.Manual)
        {
            _stopping = new CancellationTokenSource();
            _running = Task.Run(() => RunAsync(_stopping.Token), CancellationToken.None);
        }
        return Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _stopping?.Cancel();
        await _running;
    }

    private async Task RunAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            TimeSpan delay;
            try
            {
                await ExecuteAsync(cancellationToken);
                delay = Options.RepeatDelay;
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                _logger.LogError(ex, "Daemon pass failed");
                delay = Options.ErrorDelay;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            try
            {
                await Task.Delay(delay, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }
}
