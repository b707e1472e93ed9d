/*
 * Tests two host-facing services over seeded user rows. With no licence installed, the licence
 * statistics count non-deleted users per subsystem option from their AvSystems flags. The culture
 * service takes the LANGUAGE parameter of the request's user and falls back to the one stored for
 * owner -99 when that user has none or there is no request.
 */
using System.Security.Claims;
using Briraria.Delo.Platform.Storage.License;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Host.Module;
using Briraria.Platform.Licensing.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

[Collection(nameof(Database))]
public class HostServicesTests(Database database)
{
    /// <summary>
    /// Builds a request whose user carries the given id as the NameIdentifier claim. The non-empty
    /// authentication type makes the identity count as authenticated.
    /// </summary>
    private static HttpContext Request(string userId)
        => new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, userId)], "test")) };

    [Fact]
    public async Task WithoutALicenceTheTrialStatisticsCountTheUsersOfEachOption()
    {
        await database.SeedAsync(db =>
        {
            Database.Add<IUserCl>(db, p => { p.IsnLclassif = 51; p.Due = "0.51."; p.Deleted = 0; p.AvSystems = "011"; });
            Database.Add<IUserCl>(db, p => { p.IsnLclassif = 52; p.Due = "0.52."; p.Deleted = 0; p.AvSystems = "01"; });
            Database.Add<IUserCl>(db, p => { p.IsnLclassif = 53; p.Due = "0.53."; p.Deleted = 1; p.AvSystems = "011"; });
        });
        // The cached user entry is dropped after seeding, so the statistics are computed over the
        // rows just added.
        database.Invalidate(nameof(IUserCl), 51L);

        var statistics = await database.Provider.GetRequiredService<LicenseStatisticsBase>().GetLicenseStatisticsAsync();
        var options = statistics.Options.ToDictionary(p => p.OptionCode);

        // User 51 has 011, user 52 has 01, and user 53 is deleted and counted nowhere. So DeloWeb
        // counts 2, Scan counts only 51, Eds counts 0, and DeloWebSrv reports null rather than a
        // count.
        Assert.Equal(2, options[SubSystemDelo.DeloWeb.Code].UsedCount);
        Assert.Equal(1, options[SubSystemDelo.Scan.Code].UsedCount);
        Assert.Equal(0, options[SubSystemDelo.Eds.Code].UsedCount);
        Assert.Null(options[SubSystemDelo.DeloWebSrv.Code].UsedCount);
        // Without a licence, no option is available and the serial number is an empty string
        // rather than null.
        Assert.DoesNotContain(statistics.Options, p => p.IsOptionAvailable);
        Assert.Equal(string.Empty, statistics.SerialNumber);
    }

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
        // User 59 was never seeded, so it gets ru-RU from owner -99. A null request falls back to
        // the same value.
        var unknownUser = await cultures.GetCurrentCultureAsync(Request("59"));
        var noRequest = await cultures.GetCurrentCultureAsync(null);

        Assert.Equal(("en-US", "en-US"), (user.Culture.Name, user.UICulture.Name));
        Assert.Equal("ru-RU", unknownUser.Culture.Name);
        Assert.Equal("ru-RU", noRequest.UICulture.Name);
        // The system name is only checked to be non-empty.
        Assert.False(string.IsNullOrEmpty(database.Provider.GetRequiredService<ISystemNameService>().SystemName));
    }
}
