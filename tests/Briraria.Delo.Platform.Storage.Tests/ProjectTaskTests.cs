using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// The project's BPM tasks (endorse, sign, prepare) saved through the mutation pipeline behind
/// the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class ProjectTaskTests(Database database)
{
    // Technical rights by position: 46 managing processes (BpmProcManage), which counts with the
    // Admin right (the first delo right).
    private static readonly string ProcessManageRights = new string('0', 45) + "1";

    [Fact]
    public async Task EndorseTaskNeedsTheProcessRightAndAPersonAsItsExecutor()
    {
        await database.AddUserAsync(301, "0");
        await database.AddUserAsync(302, "1", ProcessManageRights);
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 301001; p.Due = "0.301.1."; p.IsNode = 1; p.ClassifName = "Viser 301"; p.Deleted = 0; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 301002; p.Due = "0.301."; p.IsNode = 0; p.ClassifName = "Department 301"; p.Deleted = 0; });
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 30101; p.CurrentFlag = 1; p.DueDocgroup = "0.301."; p.PrjStage = 1; p.FreeNum = "P-301"; p.PrjDate = new DateTime(2026, 3, 1); });
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 301; p.IsnPrj = 30101; });
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 302; p.IsnPrj = 30101; });
        });
        Action<IDataContext> Task(long isnExec) => db => Database.Add<IPrjEndorseTask>(db, p =>
        {
            p.IsnProcessTask = -10001; p.KindObj = 7; p.IsnObj = 30101; p.IsnTaskStatus = 1; p.IsCompetitive = 0; p.IsnExec = isnExec;
        });

        // A reader of the project without the right to manage processes may not create a task.
        var noRight = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 301, Task(301001)));
        Assert.Equal("TASK_0", noRight.GetCode());

        // With the right, a task is given to a person, not to a department that holds persons.
        var notPerson = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 302, Task(301002)));
        Assert.Equal("TASK_53", notPerson.GetCode());

        await using var scope = database.Provider.CreateAsyncScope();
        Assert.False(await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjEndorseTasks.AnyAsync(p => p.IsnObj == 30101));
    }
}
