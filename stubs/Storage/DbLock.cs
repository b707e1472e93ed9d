// Stand-in for the host platform's DbLock (Briraria.Platform.Storage): a named lock held by the
// database for the rest of the current transaction.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Briraria.Platform.Storage;

public static class DbLock
{
    /// <summary>
    /// Takes the transaction-scoped advisory lock of the name, waiting at most timeoutSeconds.
    /// Outside a transaction the lock is released when the statement ends.
    /// </summary>
    public static async Task GetAsync(DatabaseFacade database, string name, CancellationToken cancellationToken = default, int timeoutSeconds = 30)
    {
        var timeout = $"{timeoutSeconds}s";
        await database.ExecuteSqlAsync($"select set_config('lock_timeout', {timeout}, true)", cancellationToken);
        await database.ExecuteSqlAsync($"select pg_advisory_xact_lock(hashtextextended({name}, 0))", cancellationToken);
    }
}
