/*
 * Checks that a system parameter row can be changed through the gated mutation pipeline only by an
 * administrator who also holds the system parameters right. A refused change must throw a business
 * error with code CLASSIF_NO_RIGHT and must leave the stored value as it was.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// System settings and administration saved through the mutation pipeline behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class AdministrationTests(Database database)
{
    private const string Admin = "1";

    // Technical rights by position: 26 system parameters.
    private static readonly string SystemParmsRight = new string('0', 25) + "1";

    [Fact]
    public async Task SystemParameterIsChangedByAnAdministratorWithTheRightOnly()
    {
        // Both users are administrators, but only 151 gets the rights string, so the refusal of
        // 152 comes from the missing right alone.
        await database.AddUserAsync(151, Admin, SystemParmsRight);
        await database.AddUserAsync(152, Admin);
        await database.SeedAsync(db => Database.Add<IUserParms>(db, p => { p.IsnUserOwner = -99; p.ParmName = "MAIL_SERVER_151"; p.ParmValue = "old"; }));
        // The change finds the row by the same owner and name the seed used, so Single fails if
        // the seed did not land or a second such row appeared.
        void Change(IDataContext db) => db.UserParms.Single(p => p.IsnUserOwner == -99 && p.ParmName == "MAIL_SERVER_151").ParmValue = "new";

        // An administrator without the system parameters right is refused and nothing is stored.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 152, Change));
        Assert.Equal("CLASSIF_NO_RIGHT", refused.GetCode());
        Assert.Equal("old", await ReadValueAsync("MAIL_SERVER_151"));

        await Database.MutateAsync(database.BehindTheGate, 151, Change);
        Assert.Equal("new", await ReadValueAsync("MAIL_SERVER_151"));
    }

    /// <summary>
    /// Each read opens its own scope, so the value comes from a fresh IDataContext rather than from
    /// the one that ran the mutation.
    /// </summary>
    private async Task<string> ReadValueAsync(string parmName)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await scope.ServiceProvider.GetRequiredService<IDataContext>().UserParms
            .Where(p => p.IsnUserOwner == -99 && p.ParmName == parmName).Select(p => p.ParmValue).SingleAsync();
    }
}
