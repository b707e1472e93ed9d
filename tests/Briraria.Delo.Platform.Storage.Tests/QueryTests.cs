/*
 * Checks the query side of the module once it is started. The host-facing services must resolve,
 * and a rights checker must filter custom storage rows by user. Types without a checker must be
 * denied. The context factory must build a user's view context from the home card and cabinet, and
 * reject user ids that are not numbers.
 */
using Briraria.Delo.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Rights;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Shares the Database fixture with the other classes in the collection, and xUnit runs the tests
/// of one collection one after another.
/// </summary>
[Collection(nameof(Database))]
public class QueryTests(Database database)
{
    [Fact]
    public async Task StartResolvesTheHostFacingParts()
    {
        await using var scope = database.Provider.CreateAsyncScope();

        Assert.NotNull(scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>());
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<MutationPipeline>());
        var map = scope.ServiceProvider.GetRequiredService<QueryRightsCheckerMap>();
        // The checker map is keyed by entity type, and these two types must have checkers for the
        // tests below.
        Assert.Contains(typeof(IDepartment), map.CheckerMap.Keys);
        Assert.Contains(typeof(ICustomStorage), map.CheckerMap.Keys);
    }

    [Fact]
    public async Task CheckerKeepsOnlyWhatTheUserMayRead()
    {
        await database.AddUserAsync(10, "0");
        await database.AddUserAsync(11, "1");
        await database.SeedAsync(db =>
        {
            // Ordinary user 10 sees only the hotkeys row, administrator 11 also sees the enabled
            // groups row, and neither sees Private.Note.
            foreach (var valueId in new[] { "DeloWeb.Hotkeys", "EnabledGroups.Main", "Private.Note" })
                Database.Add<ICustomStorage>(db, p => { p.ValueId = valueId; p.Ordernum = 1; p.Value = "x"; });
        });

        var user = await database.QueryAsync("10", db => db.CustomStorages);
        var admin = await database.QueryAsync("11", db => db.CustomStorages);

        Assert.Equal(["DeloWeb.Hotkeys"], user.Select(p => p.ValueId));
        Assert.Equal(["DeloWeb.Hotkeys", "EnabledGroups.Main"], admin.Select(p => p.ValueId).Order());
    }

    [Fact]
    public async Task TypesWithoutACheckerAreDenied()
    {
        await database.AddUserAsync(12, "1");

        // Even administrator 12 is denied IProtWrite, so the denial comes from the missing checker
        // and not from the user's rights.
        await Assert.ThrowsAsync<DeniedEntityAccessException>(() => database.QueryAsync("12", _ => Array.Empty<IProtWrite>().AsQueryable()));
    }

    [Fact]
    public async Task ContextCarriesTheUsersHomeCardAndCabinet()
    {
        await database.SeedAsync(db =>
        {
            Database.Add<IUserCl>(db, p => { p.IsnLclassif = 13; p.Due = "0.13."; });
            // User 13 has a non-home card 0.13.1. and a home card 0.13.2. Both cabinets sit on the
            // home card, and the context takes 132 because it is the home cabinet.
            Database.Add<IUserCard>(db, p => { p.IsnLclassif = 13; p.Due = "0.13.1."; p.HomeCard = 0; });
            Database.Add<IUserCard>(db, p => { p.IsnLclassif = 13; p.Due = "0.13.2."; p.HomeCard = 1; });
            Database.Add<IUserCabinet>(db, p => { p.IsnLclassif = 13; p.Due = "0.13.2."; p.IsnCabinet = 131; p.HomeCabinet = 0; });
            Database.Add<IUserCabinet>(db, p => { p.IsnLclassif = 13; p.Due = "0.13.2."; p.IsnCabinet = 132; p.HomeCabinet = 1; });
            // User 14 has no card or cabinet, so its context falls back to due "0." and cabinet 0.
            Database.Add<IUserCl>(db, p => { p.IsnLclassif = 14; p.Due = "0.14."; });
        });
        await using var scope = database.Provider.CreateAsyncScope();
        var factory = scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>();

        var withCards = (await factory.CreateMutationContextAsync("13")).GetDeloContext().ViewContext;
        // The query and mutation contexts both expose the same Delo view context.
        var withoutCards = (await factory.CreateQueryContextAsync<IDepartment>("14")).GetDeloContext().ViewContext;

        Assert.Equal(("0.13.2.", 132L), (withCards.CurrentCardDue, withCards.CurrentCabIsn));
        Assert.Equal(("0.", 0L), (withoutCards.CurrentCardDue, withoutCards.CurrentCabIsn));
    }

    [Fact]
    public async Task ContextFactoryRefusesAUserIdThatIsNotANumber()
    {
        await using var scope = database.Provider.CreateAsyncScope();
        var factory = scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>();

        // Ids must parse as numbers: "admin" and "1x" both throw before any context is built.
        await Assert.ThrowsAsync<InvalidOperationException>(() => factory.CreateQueryContextAsync<IDepartment>("admin"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => factory.CreateMutationContextAsync("1x"));
    }
}
