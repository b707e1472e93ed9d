using System.Security.Claims;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Host.Module;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

[Collection(nameof(Database))]
public class HostServicesTests(Database database)
{
    private static HttpContext Request(string userId)
        => new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, userId)], "test")) };

    [Fact]
    public async Task CultureIsTheUsersLanguageElseTheSystems()
    {
        await database.SeedAsync(db =>
        {
            Database.Add<IUserCl>(db, p => { p.IsnLclassif = 50; p.Due = "0.50."; });
            Database.Add<IUserParms>(db, p => { p.IsnUserOwner = 50; p.ParmName = "LANGUAGE"; p.ParmValue = "en-US"; });
            Database.Add<IUserParms>(db, p => { p.IsnUserOwner = -99; p.ParmName = "LANGUAGE"; p.ParmValue = "ru-RU"; });
        });
        database.Invalidate(nameof(IUserParms), -99L);
        var cultures = database.Provider.GetRequiredService<ICultureSelectionService>();

        var user = await cultures.GetCurrentCultureAsync(Request("50"));
        var unknownUser = await cultures.GetCurrentCultureAsync(Request("59"));
        var noRequest = await cultures.GetCurrentCultureAsync(null);

        Assert.Equal(("en-US", "en-US"), (user.Culture.Name, user.UICulture.Name));
        Assert.Equal("ru-RU", unknownUser.Culture.Name);
        Assert.Equal("ru-RU", noRequest.UICulture.Name);
        Assert.False(string.IsNullOrEmpty(database.Provider.GetRequiredService<ISystemNameService>().SystemName));
    }
}
