/*
 * Reads the prot table through DataContextHelperService the way the host does. Rows are inserted
 * with raw SQL and a query context is created for a user. GetProt or GetProtView then filter the
 * rows by table code, object numbers and the user's read views. An unsupported table or view code,
 * or an empty object list, throws InvalidOperationException at the call.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Reading the system protocol of objects, as the host asks the module for it.
/// </summary>
[Collection(nameof(Database))]
public class ProtocolTests(Database database)
{
    [Fact]
    public async Task ProtocolOfObjectsIsFilteredByCodeOwnersAndReadRights()
    {
        await database.AddUserAsync(70, "0");
        await database.SeedAsync(db =>
        {
            // Only project 7001 gets a read-view row for user 70, so 7002 is unreadable.
            Database.Add<IPrjRc>(db, p => p.IsnPrj = 7001);
            Database.Add<IPrjRc>(db, p => p.IsnPrj = 7002);
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 70; p.IsnPrj = 7001; });
        });
        await using var scope = database.Provider.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<IDataContext>();
        // Rows for tables A and B, plus three for P: two with oper_describe BAS and one XYZ row on
        // the readable project. The interpolated values are sent as SQL parameters.
        foreach (var (table, operDescribe, refIsn) in new[] { ("A", "", 1L), ("A", "", 2L), ("A", "", 3L), ("B", "", 1L), ("P", "BAS", 7001L), ("P", "BAS", 7002L), ("P", "XYZ", 7001L) })
            await db.Database.ExecuteSqlInterpolatedAsync($"INSERT INTO prot (table_id, oper_describe, suboper_id, ref_isn) VALUES ({table}, {operDescribe}, {"I"}, {refIsn})");
        // The query context is for user 70 and type IProt. The same context is passed to every
        // call below.
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateQueryContextAsync<IProt>("70");
        var helper = scope.ServiceProvider.GetRequiredService<DataContextHelperService>();

        // The unknown table code throws at the call, before any enumeration, and the verify-rights
        // flag is still set afterwards.
        Assert.Throws<InvalidOperationException>(() => helper.GetProt("Q", [1L], context));
        Assert.True(context.GetVerifyRights());
        // Only objects 1 and 2 are asked for, so row 3 and the B row stay out.
        var objects = await helper.GetProt("A", [1L, 2L], context).ToListAsync();
        var projects = await helper.GetProt("P", [7001L, 7002L], context).ToListAsync();

        Assert.Equal([1L, 2L], objects.Select(p => p.RefIsn.Value).Order());
        // 7002 is unreadable and the XYZ row of 7001 is not returned, which leaves one row.
        Assert.Equal([7001L], projects.Select(p => p.RefIsn.Value));
        // After the reads, the context's verify-rights flag is cleared.
        Assert.False(context.GetVerifyRights());
        Assert.Throws<InvalidOperationException>(() => helper.GetProt("A", [], context));
    }

    /// <summary>
    /// Minimal input for GetProtView: an object kind and an object number.
    /// </summary>
    private sealed record ProtViewInput(long? Kind, long IsnObj) : IProtViewInput;

    [Fact]
    public async Task FileProtocolViewJoinsCreationEditsAndEntriesOfReadableFiles()
    {
        await database.SeedAsync(db =>
        {
            // User 71's SurnamePatron is what every view row shows as UserName.
            Database.Add<IUserCl>(db, p => { p.IsnLclassif = 71; p.Due = "0.71."; p.SurnamePatron = "Ivanova A."; });
            Database.Add<IUserCard>(db, p => { p.IsnLclassif = 71; p.Due = "0.71."; p.HomeCard = 1; });
            // File 7101 has both creation and update fields set and a read-view row. File 7102 has
            // only creation fields and no read-view row, so it must not appear.
            Database.Add<IRefFile>(db, p => { p.IsnRefFile = 7101; p.KindDoc = 7; p.InsDate = new DateTime(2026, 1, 1); p.InsWho = 71; p.UpdDate = new DateTime(2026, 1, 2); p.UpdWho = 71; });
            Database.Add<IRefFile>(db, p => { p.IsnRefFile = 7102; p.KindDoc = 7; p.InsDate = new DateTime(2026, 1, 1); p.InsWho = 71; });
            Database.Add<IRefFilePrjReadView>(db, p => { p.IsnLclassif = 71; p.IsnRefFile = 7101; });
            Database.Add<IPrjRc>(db, p => p.IsnPrj = 5000001);
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 71; p.IsnPrj = 5000001; });
        });
        await using var scope = database.Provider.CreateAsyncScope();
        // An entry of the file, and one of a project's file with its shipped name (P, D, D).
        foreach (var (table, oper, refIsn) in new[] { ("F", (string)null, 7101L), ("P", "D", 5000001L) })
            await scope.ServiceProvider.GetRequiredService<IDataContext>().Database
                .ExecuteSqlInterpolatedAsync($"INSERT INTO prot (table_id, oper_id, suboper_id, oper_describe, ref_isn, user_isn) VALUES ({table}, {oper}, {oper}, {"FIP"}, {refIsn}, {71L})");
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateQueryContextAsync<IProtView>("71");
        var helper = scope.ServiceProvider.GetRequiredService<DataContextHelperService>();

        var view = await helper.GetProtView("PFIL", [new ProtViewInput(128, 7101), new ProtViewInput(128, 7102), new ProtViewInput(7, 5000001)], context).ToListAsync();

        // Trace: 7101 gives three rows (its creation, its edit and the F entry), the project gives
        // one, and unreadable 7102 gives none.
        Assert.Equal([7101L, 7101L, 7101L, 5000001L], view.Select(p => p.RefIsn).Order());
        Assert.All(view, p => Assert.Equal("Ivanova A.", p.UserName));
        Assert.Equal("Project: an entry removed", Assert.Single(view, p => p.TableId == "P").Description);
        // The PDOC view code with a file input is refused at the call.
        Assert.Throws<InvalidOperationException>(() => helper.GetProtView("PDOC", [new ProtViewInput(128, 7101)], context));
    }
}
