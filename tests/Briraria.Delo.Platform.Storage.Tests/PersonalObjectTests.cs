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

    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
