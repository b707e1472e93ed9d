using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Users' personal objects through the mutation pipeline, behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class PersonalObjectTests(Database database)
{
    [Fact]
    public async Task OwnFolderIsSavedWithItsCreateDateAndAnotherUsersFolderIsRefused()
    {
        await database.AddUserAsync(141, "0");
        await database.AddUserAsync(142, "0");
        var before = DateTime.UtcNow.AddMinutes(-5);

        await Database.MutateAsync(database.BehindTheGate, 141, db => Database.Add<IUfolder>(db, p =>
        {
            p.IsnRefUfolder = -10001; p.IsnUser = 141; p.FolderName = "Mine"; p.FolderKind = UserFolderKind.DocRcKind;
        }));
        var own = await ReadAsync(db => db.Ufolders.AsNoTracking().SingleAsync(p => p.IsnUser == 141 && p.FolderName == "Mine"));
        Assert.True(own.IsnRefUfolder > 0);
        Assert.True(own.CreateDate > before);

        // A user may create folders for themselves only.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 142,
            db => Database.Add<IUfolder>(db, p => { p.IsnRefUfolder = -10001; p.IsnUser = 141; p.FolderName = "Planted"; p.FolderKind = UserFolderKind.DocRcKind; })));
        Assert.Equal("TASK_0", refused.GetCode());
        Assert.False(await ReadAsync(db => db.Ufolders.AnyAsync(p => p.FolderName == "Planted")));
    }

    [Fact]
    public async Task CardsArePutIntoTheUsersFolderEachUnderANumberOfItsOwn()
    {
        await database.AddUserAsync(5040, "0");
        await database.SeedAsync(db =>
        {
            Database.Add<IUfolder>(db, p => { p.IsnRefUfolder = 5000401; p.IsnUser = 5040; p.FolderName = "Read later"; p.FolderKind = UserFolderKind.DocRcKind; });
            Database.Add<IUfolderAccess>(db, p => { p.IsnUfolder = 5000401; p.IsnGrantee = 5040; p.CanUpdate = 1; });
            foreach (var doc in new long[] { 5000402, 5000403 })
            {
                Database.Add<IDocRc>(db, p => { p.IsnDoc = doc; p.KindDoc = 1; });
                Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 5040; p.IsnDoc = doc; });
            }
        });

        foreach (var doc in new long[] { 5000402, 5000403 })
            await Database.MutateAsync(database.BehindTheGate, 5040,
                db => Database.Add<IRefUfolder>(db, p => { p.Isn = -10001; p.IsnRefUfolder = 5000401; p.IsnRefDoc = doc; p.KindDoc = 1; }));

        var rows = await ReadAsync(db => db.RefUfolders.Where(p => p.IsnRefUfolder == 5000401).OrderBy(p => p.IsnRefDoc).ToListAsync());
        Assert.Equal([5000402L, 5000403L], rows.Select(p => p.IsnRefDoc!.Value));
        Assert.All(rows, p => Assert.Equal(5040L, p.CreateWho));
        Assert.Equal(2, rows.Select(p => p.Isn).Where(p => p > 0).Distinct().Count());
    }

    [Fact]
    public async Task SessionsOfOneUserAreKeptApartByTheirNumbers()
    {
        // An administrator with the technical right of users (1).
        await database.AddUserAsync(5041, "1", "1");
        await database.AddUserAsync(5042, "0");

        await Database.MutateAsync(database.BehindTheGate, 5041, db =>
        {
            Database.Add<IWapiSession>(db, p => { p.IslSid = -10001; p.Uisn = 5042; });
            Database.Add<IWapiSession>(db, p => { p.IslSid = -10002; p.Uisn = 5042; p.App = "Web"; });
        });

        var sessions = await ReadAsync(db => db.WapiSessions.Where(p => p.Uisn == 5042).ToListAsync());
        Assert.Equal([null, "Web"], sessions.Select(p => p.App).Order());
        Assert.Equal(2, sessions.Select(p => p.IslSid).Where(p => p > 0).Distinct().Count());
    }

    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
