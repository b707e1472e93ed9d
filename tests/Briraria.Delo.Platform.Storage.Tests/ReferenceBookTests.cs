using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Reference books saved through the mutation pipeline behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class ReferenceBookTests(Database database)
{
    private const string Admin = "1";

    // Technical rights by position: 18 cabinets.
    private static readonly string CabinetRights = new string('0', 17) + "1";

    [Fact]
    public async Task NewCabinetGetsItsTenFolders()
    {
        await database.AddUserAsync(111, Admin, CabinetRights);
        await database.SeedAsync(db => Database.Add<IUserTech>(db, p => { p.IsnLclassif = 111; p.FuncNum = 18; p.Due = "0."; p.Allowed = 1; }));
        long key = 0;

        await Database.MutateAsync(database.BehindTheGate, 111,
            db => Database.Add<ICabinet>(db, p => { p.IsnCabinet = -10001; p.Due = "0.111."; p.CabinetName = "Archive"; }),
            dch => key = dch.SequenceMap.Single(p => p.Value.Cik == -10001).Value.GetKey(dch.SequenceMap.Keys.Single(p => p is ICabinet))!.Value);

        var folders = await ReadAsync(db => db.Folders.AsNoTracking().Where(p => p.IsnCabinet == key).ToListAsync());
        Assert.True(key > 0);
        Assert.Equal(Enumerable.Range(1, 10), folders.Select(p => (int)p.FolderKind!.Value).Order());
        Assert.All(folders, p => Assert.Equal(0L, p.UserCount));
        Assert.All(folders, p => Assert.True(p.IsnFolder > 0));
    }

    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
