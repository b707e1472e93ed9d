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
            Database.Add<IPrjRc>(db, p => p.IsnPrj = 7001);
            Database.Add<IPrjRc>(db, p => p.IsnPrj = 7002);
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 70; p.IsnPrj = 7001; });
        });
        await using var scope = database.Provider.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<IDataContext>();
        foreach (var (table, operDescribe, refIsn) in new[] { ("A", "", 1L), ("A", "", 2L), ("A", "", 3L), ("B", "", 1L), ("P", "BAS", 7001L), ("P", "BAS", 7002L), ("P", "XYZ", 7001L) })
            await db.Database.ExecuteSqlInterpolatedAsync($"INSERT INTO prot (table_id, oper_describe, suboper_id, ref_isn) VALUES ({table}, {operDescribe}, {"I"}, {refIsn})");
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateQueryContextAsync<IProt>("70");
        var helper = scope.ServiceProvider.GetRequiredService<DataContextHelperService>();

        Assert.Throws<InvalidOperationException>(() => helper.GetProt("Q", [1L], context));
        Assert.True(context.GetVerifyRights());
        var objects = await helper.GetProt("A", [1L, 2L], context).ToListAsync();
        var projects = await helper.GetProt("P", [7001L, 7002L], context).ToListAsync();

        Assert.Equal([1L, 2L], objects.Select(p => p.RefIsn.Value).Order());
        Assert.Equal([7001L], projects.Select(p => p.RefIsn.Value));
        Assert.False(context.GetVerifyRights());
        Assert.Throws<InvalidOperationException>(() => helper.GetProt("A", [], context));
    }
}
