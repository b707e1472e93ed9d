/*
 * Checks the mutation pipeline behind the gate for process-task competitors. It refuses a new
 * competitor that names no task, and it accepts a change to a competitor loaded together with its
 * task. Every outcome is confirmed by reading from a fresh Provider scope.
 */
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// BPM tasks on projects behind the licence gate: a competitor of a process task.
/// </summary>
[Collection(nameof(Database))]
public class TaskTests(Database database)
{
    private const string Admin = "1";

    [Fact]
    public async Task CompetitorIsSavedOnlyWithItsTask()
    {
        await database.AddUserAsync(251, Admin);
        await database.SeedAsync(db =>
        {
            Database.Add<IProcessTask>(db, p => { p.IsnProcessTask = 2510; p.KindObj = 7; p.IsnTaskStatus = 1; });
            Database.Add<IProcessTaskCompetitor>(db, p => { p.IsnProcessTaskCompetitor = 2511; p.IsnProcessTask = 2510; p.IsnExec = 251; });
        });

        // A competitor without a process task is refused by its logic.
        await Assert.ThrowsAsync<Briraria.Delo.Platform.Storage.Exceptions.DeniedEntityAccessException>(() => Database.MutateAsync(database.BehindTheGate, 251,
            db => Database.Add<IProcessTaskCompetitor>(db, p => { p.IsnProcessTaskCompetitor = -10001; p.IsnExec = 252; })));
        // The throw left nothing stored: no competitor carries the executor 252.
        Assert.False(await ReadAsync(db => db.ProcessTaskCompetitors.AnyAsync(p => p.IsnExec == 252)));

        // A competitor of its task is saved.
        await Database.MutateAsync(database.BehindTheGate, 251, db =>
            db.ProcessTaskCompetitors.Include(p => p.ProcessTask).Single(p => p.IsnProcessTaskCompetitor == 2511).IsnExec = 253);
        // The competitor was loaded with its ProcessTask included, so the task is present when the
        // change to IsnExec is saved. The read-back shows 253.
        Assert.Equal(253L, await ReadAsync(db => db.ProcessTaskCompetitors.Where(p => p.IsnProcessTaskCompetitor == 2511).Select(p => p.IsnExec).SingleAsync()));
    }

    /// <summary>
    /// Each read gets its own scope, which is disposed after the delegate's task completes.
    /// </summary>
    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
