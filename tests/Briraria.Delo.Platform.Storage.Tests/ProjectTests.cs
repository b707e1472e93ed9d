using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Projects and their rows saved through the mutation pipeline behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class ProjectTests(Database database)
{
    [Fact]
    public async Task ForumPostNeedsReadAndWorkRightsOnTheProject()
    {
        await database.AddUserAsync(211, "0");
        await database.AddUserAsync(212, "0");
        await database.SeedAsync(db =>
        {
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 21101; p.CurrentFlag = 1; p.DueDocgroup = "0.211."; p.PrjStage = 1; });
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 211; p.IsnPrj = 21101; });
        });
        void Change(IDataContext db) => Database.Add<IPrjForum>(db, p => { p.IsnPrjForum = -10001; p.IsnPrj = 21101; });

        // A user who cannot read the project is refused.
        var unread = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 212, Change));
        Assert.Equal("OTHER_76", unread.GetCode());

        // A reader who is not an executor allowed to work with the project is refused as well.
        var reader = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 211, Change));
        Assert.Equal("OTHER_66", reader.GetCode());

        await using var scope = database.Provider.CreateAsyncScope();
        Assert.False(await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjForums.AnyAsync(p => p.IsnPrj == 21101));
    }
}
