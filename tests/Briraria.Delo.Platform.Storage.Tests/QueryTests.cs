using Briraria.Delo.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Rights;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

[Collection(nameof(Database))]
public class QueryTests(Database database)
{
    private async Task<List<T>> QueryAsync<T>(string userId, Func<IDataContext, IQueryable<T>> source)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        var query = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateQueryContextAsync<T>(userId);
        query.Source = source(scope.ServiceProvider.GetRequiredService<IDataContext>());
        return (List<T>)await scope.ServiceProvider.GetRequiredService<QueryPipeline>().ExecuteAsync(query);
    }

    [Fact]
    public async Task StartResolvesTheHostFacingParts()
    {
        await using var scope = database.Provider.CreateAsyncScope();

        Assert.NotNull(scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>());
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<MutationPipeline>());
        var map = scope.ServiceProvider.GetRequiredService<QueryRightsCheckerMap>();
        Assert.Contains(typeof(IDepartment), map.CheckerMap.Keys);
        Assert.Contains(typeof(ICustomStorage), map.CheckerMap.Keys);
    }

    [Fact]
    public async Task CheckerKeepsOnlyWhatTheUserMayRead()
    {
        await database.AddUserAsync(10, "0");
        await database.AddUserAsync(11, "1");
        await using (var scope = database.Provider.CreateAsyncScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<IDataContext>();
            foreach (var valueId in new[] { "DeloWeb.Hotkeys", "EnabledGroups.Main", "Private.Note" })
                Database.Add<ICustomStorage>(db, p => { p.ValueId = valueId; p.Ordernum = 1; p.Value = "x"; });
            await db.SaveChangesAsync();
        }

        var user = await QueryAsync("10", db => db.CustomStorages);
        var admin = await QueryAsync("11", db => db.CustomStorages);

        Assert.Equal(["DeloWeb.Hotkeys"], user.Select(p => p.ValueId));
        Assert.Equal(["DeloWeb.Hotkeys", "EnabledGroups.Main"], admin.Select(p => p.ValueId).Order());
    }

    [Fact]
    public async Task TypesWithoutACheckerAreDenied()
    {
        await database.AddUserAsync(12, "1");

        await Assert.ThrowsAsync<DeniedEntityAccessException>(() => QueryAsync("12", _ => Array.Empty<IProtWrite>().AsQueryable()));
    }

    [Fact]
    public async Task ContextFactoryRefusesAUserIdThatIsNotANumber()
    {
        await using var scope = database.Provider.CreateAsyncScope();
        var factory = scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>();

        await Assert.ThrowsAsync<InvalidOperationException>(() => factory.CreateQueryContextAsync<IDepartment>("admin"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => factory.CreateMutationContextAsync("1x"));
    }
}
