using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Licensing.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// The user record behind the licence gate: its logic and the licence seats of personal options.
/// </summary>
[Collection(nameof(Database))]
public class UserTests(Database database)
{
    private const string Admin = "1";

    // Technical rights by position: 1 users.
    private const string UserRights = "1";

    [Fact]
    public async Task PersonalOptionIsRefusedWithoutALicenceSeat()
    {
        await database.AddUserAsync(161, Admin, UserRights);

        // Position 2 of AvSystems is a personal option (the web client): a new user who takes it
        // takes a seat, and the licence (the stand-in has none) lists no such option.
        var error = await Assert.ThrowsAsync<LicenseException>(() => Database.MutateAsync(database.BehindTheGate, 161,
            db => Database.Add<IUserCl>(db, p => { p.IsnLclassif = -10001; p.ClassifName = "Seatless"; p.Due = "0.161."; p.AvSystems = "01"; p.DeloRights = "0"; })));
        Assert.Contains("DeloWeb", error.Message);

        await using var scope = database.Provider.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<IDataContext>();
        Assert.False(await db.UserCls.AnyAsync(p => p.ClassifName == "Seatless"));
    }
}
