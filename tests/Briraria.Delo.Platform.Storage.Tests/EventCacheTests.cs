using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Briraria.Delo.Platform.Storage.Tests;

[Collection(nameof(Database))]
public class EventCacheTests(Database database)
{
    [Fact]
    public async Task EventsComeFromTheDatabaseUntilTheDaemonCachesThem()
    {
        await database.SeedAsync(db =>
        {
            foreach (var isl in new long[] { 10, 11, 12 })
                Database.Add<IEvntFeed>(db, p => { p.IslEvent = isl; p.KindObject = 4; p.ObjectId = $"ISN#{isl}"; });
        });
        var events = database.Provider.GetRequiredService<IEventCachingService>();

        var fromDatabase = await events.GetAsync(11, 1);
        var daemon = database.Provider.GetServices<IHostedService>().Single(p => p.GetType().Name == "EventCacheRefreshDaemon");
        await daemon.StartAsync(default);
        await Task.Delay(2000);
        await daemon.StopAsync(default);
        await database.SeedAsync(db => db.EvntFeeds.ExecuteDelete());
        var fromCache = await events.GetAsync(11, 5);
        var pastTheCache = await events.GetAsync(13, 5);

        Assert.Equal([11L], fromDatabase.Select(p => p.IslEvent));
        Assert.Equal([11L, 12L], fromCache.Select(p => p.IslEvent));
        Assert.Empty(pastTheCache);
        await Assert.ThrowsAsync<ArgumentException>(() => events.GetAsync(0, 10001));
    }
}
