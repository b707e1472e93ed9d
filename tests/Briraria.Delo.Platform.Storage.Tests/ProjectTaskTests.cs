using Briraria.Delo.Platform.Storage.Extensions;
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

    [Fact]
    public async Task EndorseSubtaskIsDeletedOrCancelledAndRestoredWithItsVisaAndCancelledWithItsParent()
    {
        // User 6410 (Admin, 11 endorsing projects for the persons under 0.6410., ExecProject) works
        // in person 4's department, the project's author, who manages its endorsement.
        var rights = ("1" + new string('0', 30) + "1").ToCharArray();
        rights[10] = '1';
        await database.AddUserAsync(6410, new string(rights), ProcessManageRights);
        await database.SeedAsync(db =>
        {
            db.UserCls.Single(p => p.IsnLclassif == 6410).DueDep = "0.6410.4.";
            Database.Add<IUserDep>(db, p => { p.IsnLclassif = 6410; p.FuncNum = 11; p.Due = "0.6410."; p.Deep = 1; p.Allowed = 1; });
            foreach (var n in new[] { 1, 2, 3, 4 })
                Database.Add<IDepartment>(db, p => { p.IsnNode = 6410000 + n; p.Due = $"0.6410.{n}."; p.IsNode = 1; p.ClassifName = $"Person 6410 {n}"; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 6410009; p.Due = "0.6410."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Outgoing 6410"; });
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 6410001; p.IsnPrjBatch = 6410001; p.CurrentFlag = 1; p.DueDocgroup = "0.6410."; p.PrjStage = 1; p.FreeNum = "P-6410"; p.PrjDate = new DateTime(2026, 3, 1); });
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 6410; p.IsnPrj = 6410001; });
            Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = 6410001; p.IsnPrj = 6410001; p.DuePerson = "0.6410.4."; p.IsAuthor = 1; p.IsExec = 1; p.CanManageExec = 1; p.CanManageEndorse = 1; p.Ordernum = 1; });
        });
        Task Change(Action<IDataContext> change) => Database.MutateAsync(database.BehindTheGate, 6410, change);
        Action<IDataContext> Give(long isnExec, long? isnParentTask = null) => db => Database.Add<IPrjEndorseTask>(db, p =>
        {
            p.IsnProcessTask = -10001; p.KindObj = 7; p.IsnObj = 6410001; p.IsnTaskStatus = 1; p.IsCompetitive = 0; p.IsnExec = isnExec; p.PlanDate = new DateTime(2026, 3, 10);
            p.IsnParentTask = isnParentTask == null ? null : db.PrjEndorseTasks.Single(t => t.IsnProcessTask == isnParentTask).IsnProcessTask;
        });
        // The executors of the project's endorse tasks with their statuses, and the visas it holds.
        async Task<string> ReadAsync()
        {
            await using var scope = database.Provider.CreateAsyncScope();
            var db = scope.ServiceProvider.GetRequiredService<IDataContext>();
            var tasks = await db.PrjEndorseTasks.Where(p => p.IsnObj == 6410001).OrderBy(p => p.IsnExec).Select(p => p.IsnExec + ":" + p.IsnTaskStatus).ToListAsync();
            return string.Join(" ", tasks) + "; visas " + await db.PrjVisaSigns.CountAsync(p => p.IsnPrj == 6410001);
        }

        // Person 1 endorses; persons 2 and 3 endorse under that task.
        await Change(Give(6410001));
        var parent = await ReadParentAsync();
        await Change(Give(6410002, parent));
        await Change(Give(6410003, parent));
        Assert.Equal("6410001:2 6410002:1 6410003:1; visas 3", await ReadAsync());

        // A subtask not begun is deleted with its visa.
        await Change(db => db.SetDeletedState(db.PrjEndorseTasks.Single(p => p.IsnExec == 6410002)));
        Assert.Equal("6410001:2 6410003:1; visas 2", await ReadAsync());

        // A cancelled subtask loses its visa and gets a new one when it is restored.
        await Change(db => db.PrjEndorseTasks.Single(p => p.IsnExec == 6410003).IsnTaskStatus = (long)TaskStatusCode.Cancel);
        Assert.Equal("6410001:2 6410003:5; visas 1", await ReadAsync());
        await Change(db => db.PrjEndorseTasks.Single(p => p.IsnExec == 6410003).IsnTaskStatus = (long)TaskStatusCode.InWork);
        Assert.Equal("6410001:2 6410003:1; visas 2", await ReadAsync());

        // The cancelled task cancels its open subtask; neither keeps its visa.
        await Change(db => db.PrjEndorseTasks.Single(p => p.IsnProcessTask == parent).IsnTaskStatus = (long)TaskStatusCode.Cancel);
        Assert.Equal("6410001:5 6410003:5; visas 0", await ReadAsync());

        async Task<long> ReadParentAsync()
        {
            await using var scope = database.Provider.CreateAsyncScope();
            return (await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjEndorseTasks.SingleAsync(p => p.IsnObj == 6410001)).IsnProcessTask!.Value;
        }
    }

    [Fact]
    public async Task PrepareSubtaskIsCancelledAndRestoredWithItsExecutorRow()
    {
        // User 6430 (Admin, ExecProject for the persons under 0.6430.) works in person 4's
        // department, the project's author, who manages its executors.
        await database.AddUserAsync(6430, "1" + new string('0', 30) + "1", ProcessManageRights);
        await database.SeedAsync(db =>
        {
            db.UserCls.Single(p => p.IsnLclassif == 6430).DueDep = "0.6430.4.";
            Database.Add<IUserDep>(db, p => { p.IsnLclassif = 6430; p.FuncNum = 32; p.Due = "0.6430."; p.Deep = 1; p.Allowed = 1; });
            foreach (var n in new[] { 1, 2, 4 })
                Database.Add<IDepartment>(db, p => { p.IsnNode = 6430000 + n; p.Due = $"0.6430.{n}."; p.IsNode = 1; p.ClassifName = $"Person 6430 {n}"; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 6430009; p.Due = "0.6430."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Outgoing 6430"; });
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 6430001; p.IsnPrjBatch = 6430001; p.CurrentFlag = 1; p.DueDocgroup = "0.6430."; p.PrjStage = 1; p.FreeNum = "P-6430"; p.PrjDate = new DateTime(2026, 3, 1); });
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 6430; p.IsnPrj = 6430001; });
            Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = 6430001; p.IsnPrj = 6430001; p.DuePerson = "0.6430.4."; p.IsAuthor = 1; p.IsExec = 1; p.CanManageExec = 1; p.Ordernum = 1; });
        });
        Task Change(Action<IDataContext> change) => Database.MutateAsync(database.BehindTheGate, 6430, change);
        async Task<(long?, long?)> SubtaskAsync()
        {
            await using var scope = database.Provider.CreateAsyncScope();
            var task = await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjPrepTasks.Include(p => p.PrjExec).SingleAsync(p => p.IsnExec == 6430002);
            return (task.IsnTaskStatus, task.PrjExec?.IsnPrjExec);
        }

        // Person 1 prepares the project, person 2 under that task.
        await Change(db => Database.Add<IPrjPrepTask>(db, p =>
        {
            p.IsnProcessTask = -10001; p.KindObj = 7; p.IsnObj = 6430001; p.IsnTaskStatus = 1; p.IsCompetitive = 0; p.IsnExec = 6430001; p.PlanDate = new DateTime(2026, 3, 10);
        }));
        await Change(db => Database.Add<IPrjPrepTask>(db, p =>
        {
            p.IsnProcessTask = -10001; p.KindObj = 7; p.IsnObj = 6430001; p.IsnTaskStatus = 1; p.IsCompetitive = 0; p.IsnExec = 6430002; p.PlanDate = new DateTime(2026, 3, 10);
            p.IsnParentTask = db.PrjPrepTasks.Single(t => t.IsnExec == 6430001).IsnProcessTask;
        }));

        // The cancelled subtask loses its executor row and gets a new one when it is restored.
        await Change(db => db.PrjPrepTasks.Single(p => p.IsnExec == 6430002).IsnTaskStatus = (long)TaskStatusCode.Cancel);
        Assert.Equal(((long?)TaskStatusCode.Cancel, null), await SubtaskAsync());
        await Change(db => db.PrjPrepTasks.Single(p => p.IsnExec == 6430002).IsnTaskStatus = (long)TaskStatusCode.InWork);
        var (status, executorRow) = await SubtaskAsync();
        Assert.Equal((long)TaskStatusCode.InWork, status);
        Assert.NotNull(executorRow);
    }

    [Fact]
    public async Task EndorseSignAndPrepareTasksAreSavedWithTheirKeysAndRows()
    {
        // User 5310 (Admin and ExecProject) works in person 4's department, the project's author,
        // who manages its endorsement.
        await database.AddUserAsync(5310, "1" + new string('0', 30) + "1", ProcessManageRights);
        await database.SeedAsync(db =>
        {
            db.UserCls.Single(p => p.IsnLclassif == 5310).DueDep = "0.5310.4.";
            foreach (var n in new[] { 1, 2, 3, 4, 5 })
                Database.Add<IDepartment>(db, p => { p.IsnNode = 5310000 + n; p.Due = $"0.5310.{n}."; p.IsNode = 1; p.ClassifName = $"Person 5310 {n}"; p.Deleted = 0; });
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 5310001; p.IsnPrjBatch = 5310001; p.CurrentFlag = 1; p.DueDocgroup = "0.5310."; p.PrjStage = 1; p.FreeNum = "P-5310"; p.PrjDate = new DateTime(2026, 3, 1); });
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 5310; p.IsnPrj = 5310001; });
            Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = 5310001; p.IsnPrj = 5310001; p.DuePerson = "0.5310.4."; p.IsAuthor = 1; p.IsExec = 1; p.CanManageExec = 1; p.CanManageEndorse = 1; p.Ordernum = 1; });
        });
        Action<IProcessTask> Fill(long isnExec) => p =>
        {
            p.IsnProcessTask = -10001; p.KindObj = 7; p.IsnObj = 5310001; p.IsnTaskStatus = 1; p.IsCompetitive = 0; p.IsnExec = isnExec; p.PlanDate = new DateTime(2026, 3, 10);
        };

        // Person 1 endorses and prepares, person 2 signs; the sign task is given with a competitor,
        // person 3, who names it by its provisional key.
        await Database.MutateAsync(database.BehindTheGate, 5310, db => Database.Add<IPrjEndorseTask>(db, Fill(5310001)));
        await Database.MutateAsync(database.BehindTheGate, 5310, db =>
        {
            Database.Add<IPrjSignTask>(db, Fill(5310002));
            Database.Add<IProcessTaskCompetitor>(db, p => { p.IsnProcessTaskCompetitor = -10002; p.IsnProcessTask = -10001; p.IsnExec = 5310003; });
        });
        await Database.MutateAsync(database.BehindTheGate, 5310, db => Database.Add<IPrjPrepTask>(db, Fill(5310001)));
        // Person 5 endorses under the sign task, a parent of another kind.
        await Database.MutateAsync(database.BehindTheGate, 5310, db => Database.Add<IPrjEndorseTask>(db, p =>
        {
            Fill(5310005)(p);
            p.IsnParentTask = db.PrjSignTasks.Single(t => t.IsnObj == 5310001).IsnProcessTask;
        }));

        await using var scope = database.Provider.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<IDataContext>();
        // Each task takes its key; the endorse task holds a visa, the sign task a signature, the
        // prepare task an executor row of its executor.
        var endorse = await db.PrjEndorseTasks.Include(p => p.PrjVisaSign).SingleAsync(p => p.IsnObj == 5310001 && p.IsnParentTask == null);
        Assert.True(endorse.IsnProcessTask > 0);
        Assert.Equal((VisaSignKind.Visa, VisaSignSignType.None, "0.5310.1."), (endorse.PrjVisaSign.Kind, endorse.PrjVisaSign.SignType, endorse.PrjVisaSign.DuePerson));
        var sign = await db.PrjSignTasks.Include(p => p.PrjVisaSign).SingleAsync(p => p.IsnObj == 5310001);
        Assert.True(sign.IsnProcessTask > 0);
        Assert.Equal((VisaSignKind.Sign, "0.5310.2."), (sign.PrjVisaSign.Kind, sign.PrjVisaSign.DuePerson));
        var prepare = await db.PrjPrepTasks.Include(p => p.PrjExec).SingleAsync(p => p.IsnObj == 5310001);
        Assert.True(prepare.IsnProcessTask > 0);
        Assert.Equal("0.5310.1.", prepare.PrjExec.DuePerson);
        // The endorse subtask reaches its parent sign task; the competitor takes its key and reaches
        // its sign task; the project's tasks are those of every kind.
        var subtask = await db.PrjEndorseTasks.Include(p => p.ParentTask).SingleAsync(p => p.IsnExec == 5310005);
        Assert.Equal(sign.IsnProcessTask, Assert.IsAssignableFrom<IPrjSignTask>(subtask.ParentTask).IsnProcessTask);
        var competitor = await db.ProcessTaskCompetitors.Include(p => p.ProcessTask).SingleAsync(p => p.IsnExec == 5310003);
        Assert.True(competitor.IsnProcessTaskCompetitor > 0);
        Assert.Equal(sign.IsnProcessTask, Assert.IsAssignableFrom<IPrjSignTask>(competitor.ProcessTask).IsnProcessTask);
        var tasks = (await db.PrjRcs.Include(p => p.ProcessTasks).SingleAsync(p => p.IsnPrj == 5310001)).ProcessTasks;
        Assert.Equal([endorse.IsnProcessTask, sign.IsnProcessTask, prepare.IsnProcessTask, subtask.IsnProcessTask], tasks.Select(p => p.IsnProcessTask).Order());
    }
}
