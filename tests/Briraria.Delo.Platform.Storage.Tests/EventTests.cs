/*
 * Covers two event services against the shared test database: a cached reader of the event feed
 * and a writer that queues changes per subscription. The cache test seeds three feed rows and
 * reads once before the refresh daemon has run. It then runs the daemon for two seconds, empties
 * the feed table and reads again, so every later result can only come from the cache. The queue
 * test queues two department changes, flushes them through a query context and reads the queue
 * table back as joined strings.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Event;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Tests in this collection never run in parallel with each other, which matters because they all
/// seed and invalidate one shared database.
/// </summary>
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

        // This read comes before the daemon has run. It expects exactly [11], so the first
        // argument is where the range starts and the second caps how many rows come back.
        var fromDatabase = await events.GetAsync(11, 1);
        // The daemon is picked from the hosted services by its type name. Single fails the test if
        // it is missing or registered twice.
        var daemon = database.Provider.GetServices<IHostedService>().Single(p => p.GetType().Name == "EventCacheRefreshDaemon");
        await daemon.StartAsync(default);
        await Task.Delay(2000);
        await daemon.StopAsync(default);
        // Every feed row is deleted after the daemon stops, so the reads below can succeed only
        // from what it cached.
        await database.SeedAsync(db => db.EvntFeeds.ExecuteDelete());
        // From 11 with a limit of 5, only 11 and 12 exist, so two rows come back. 13 lies past the
        // last cached row and gives an empty list. 10 with a limit of 1 gives just 10.
        var fromCache = await events.GetAsync(11, 5);
        var pastTheCache = await events.GetAsync(13, 5);
        var oneFromCache = await events.GetAsync(10, 1);

        Assert.Equal([11L], fromDatabase.Select(p => p.IslEvent));
        Assert.Equal([11L, 12L], fromCache.Select(p => p.IslEvent));
        Assert.Empty(pastTheCache);
        Assert.Equal([10L], oneFromCache.Select(p => p.IslEvent));
        // A count of 10001 must be rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => events.GetAsync(0, 10001));
    }
}

[Collection(nameof(Database))]
public class EventQueueTests(Database database)
{
    [Fact]
    public async Task FlushWritesOneRowPerSubscriptionWithTheChangeFlags()
    {
        await database.AddUserAsync(61, "1");
        await database.SeedAsync(db =>
        {
            Database.Add<IBrirariaObject>(db, p => { p.IsnBrirariaObjects = 7; p.ObjectName = "department"; });
            Database.Add<IEvntSubscription>(db, p => p.IsnSubscription = 1);
            Database.Add<IEvntSubscription>(db, p => p.IsnSubscription = 2);
        });
        // The cache entry for object 7 is dropped after seeding, so the writer sees the department
        // object row and its kind 7 that appear in the expected rows.
        database.Invalidate(nameof(IBrirariaObject), 7L);
        await using var scope = database.Provider.CreateAsyncScope();
        var writer = scope.ServiceProvider.GetRequiredService<EvntQueueItemWriter>();
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateQueryContextAsync<IDepartment>("61");

        // The key is passed as a delegate. A numeric key is written as ISN#5 in object_id, while a
        // string key such as 0.1. is written as it stands.
        await writer.WriteAsync<IDepartment>(() => 5L, EntityState.Added);
        await writer.WriteAsync<IDepartment>(() => "0.1.", EntityState.Modified, flags: "DUE");
        // Nothing reaches evnt_queue_item before FlushAsync. Each queued change is then written
        // once per subscription, so two changes and two subscriptions make four rows.
        await writer.FlushAsync(context);
        var rows = await scope.ServiceProvider.GetRequiredService<DataContext>().Database.SqlQueryRaw<string>(
            "SELECT concat_ws('|', isn_subscription, kind_event, kind_object, object_id, flags) AS \"Value\" FROM evnt_queue_item ORDER BY 1").ToListAsync();

        // Each row reads subscription|kind_event|kind_object|object_id|flags. Added gives kind 0
        // and I_DEPARTMENT, Modified gives 1 and U_DEPARTMENT, and extra flags are appended
        // between commas.
        Assert.Equal([
            "1|0|7|ISN#5|,I_DEPARTMENT,", "1|1|7|0.1.|,U_DEPARTMENT,DUE,",
            "2|0|7|ISN#5|,I_DEPARTMENT,", "2|1|7|0.1.|,U_DEPARTMENT,DUE,"], rows);
        // Unchanged is not accepted as a change kind.
        await Assert.ThrowsAsync<ArgumentException>(() => writer.WriteAsync<IDepartment>(() => 5L, EntityState.Unchanged));
    }
}
