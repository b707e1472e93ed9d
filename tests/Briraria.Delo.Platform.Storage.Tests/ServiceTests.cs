/*
 * Seeds rows through the shared Database fixture, then resolves storage services from a DI scope
 * and calls them as the host would. The forward test goes through BehindTheGate: it builds a
 * mutation context for user "261", hands it to DataContextHelperService, then calls
 * GroupOperationService and checks that no forward row was stored. The successor test reads
 * DepartmentHelperService from Provider, with every date taken relative to today so it holds on
 * any run date.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// The host-facing services, resolved and called as the host calls them.
/// </summary>
[Collection(nameof(Database))]
public class ServiceTests(Database database)
{
    [Fact]
    public async Task GroupForwardSkipsACardTheUserMayNotForward()
    {
        // The user works in the card 0.261., reads the card and holds EditRc (the third card
        // function) there for the card's docgroup, but not ForwardRc (the fifth).
        await database.AddUserAsync(261, "1");
        await database.SeedAsync(db =>
        {
            // "00100" sets only the third position. The single docgroup grant below is also for
            // FuncNum 3, so no row grants the fifth function.
            db.UserCards.Single(p => p.IsnLclassif == 261).Funclist = "00100";
            Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 261; p.DueCard = "0.261."; p.FuncNum = 3; p.Due = "0.261.1."; p.Allowed = 1; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 261001; p.Due = "0.261."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 261"; p.ClassifName = "Card 261"; p.Deleted = 0; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 261002; p.Due = "0.261.2."; p.IsNode = 0; p.ClassifName = "Addressee 261"; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 261003; p.Due = "0.261.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Letters 261"; });
            // This card matches the mark "26101:3" built below: IsnDoc 26101 and KindDoc 3,
            // registered in the card 261001 of 0.261.
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 26101; p.KindDoc = 3; p.DueDocgroup = "0.261.1."; p.IsnCardReg = 261001; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 261; p.IsnDoc = 26101; });
        });

        await using (var scope = database.BehindTheGate.CreateAsyncScope())
        {
            // The context is built for user "261", and this scope's helper receives it before the
            // group operation runs in the same scope.
            var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("261");
            scope.ServiceProvider.GetRequiredService<DataContextHelperService>().Init(context);
            var args = new GroupOperationArgs { Marked = "26101:3", AddedParms = { ["ClassifIds"] = "0.261.2." } };
            var result = await scope.ServiceProvider.GetRequiredService<GroupOperationService>().ForwardRcAsync(args, context);
            // The skipped card comes back in the result message, one not processed of one marked,
            // not as an exception.
            Assert.Equal("Не обработано записей: 1 из 1", result.Message);
        }
        // A separate scope on Provider reads what was stored, so nothing tracked by the mutating
        // scope answers the check.
        await using (var scope = database.Provider.CreateAsyncScope())
            Assert.False(await scope.ServiceProvider.GetRequiredService<IDataContext>().Forwards.AnyAsync(p => p.IsnDoc == 26101));
    }

    [Fact]
    public async Task DepartmentSuccessorIsTheOneActiveOnTheDate()
    {
        // 0.263. was replaced by 0.265. until yesterday and by 0.264. from today on.
        var today = DateTime.Today;
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 263001; p.Due = "0.263."; p.IsNode = 0; p.ClassifName = "Replaced 263"; p.Deleted = 0; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 264001; p.Due = "0.264."; p.IsNode = 0; p.ClassifName = "Successor 264"; p.Deleted = 0; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 265001; p.Due = "0.265."; p.IsNode = 0; p.ClassifName = "Former successor 265"; p.Deleted = 0; });
            Database.Add<IDepartmentRepl>(db, p => { p.IsnDepartmentRepl = 263; p.DueDep = "0.263."; p.DueReplaces = "0.265."; p.StartDate = today.AddDays(-30); p.EndDate = today.AddDays(-1); });
            Database.Add<IDepartmentRepl>(db, p => { p.IsnDepartmentRepl = 264; p.DueDep = "0.263."; p.DueReplaces = "0.264."; p.StartDate = today; p.EndDate = today.AddDays(30); });
        });

        await using var scope = database.Provider.CreateAsyncScope();
        var helper = scope.ServiceProvider.GetRequiredService<DepartmentHelperService>();

        // Today falls in the second range, today to today plus 30, which gives 0.264. Two days
        // back falls in the first range, minus 30 to minus 1, which gives 0.265.
        Assert.Equal("0.264.", (await helper.GetReplacementsAsync("0.263.", today))?.Due);
        Assert.Equal("0.265.", (await helper.GetReplacementsAsync("0.263.", today.AddDays(-2)))?.Due);
        var byDue = await helper.GetReplacementsAsync(new[] { "0.263.", "0.264." }, today);
        // Only 0.263. has a replacement on that date, so the batch result holds a single entry
        // whose Value is 0.264. The due 0.264. gets no entry.
        Assert.Equal("0.264.", Assert.Single(byDue).Value.Due);
    }
}
