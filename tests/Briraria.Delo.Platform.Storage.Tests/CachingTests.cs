/*
 * Checks that the docgroup and file category caches keep serving their first load after the
 * database changes. They reload only after database.Invalidate is called with a matching table and
 * key.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

[Collection(nameof(Database))]
public class CachingTests(Database database)
{
    /// <summary>
    /// ExecuteUpdate writes straight to the database without tracked entities, so the tests below
    /// can show the cache ignoring the change until Invalidate is called.
    /// </summary>
    private Task SetDefaultAsync(string value) => database.SeedAsync(db =>
        db.PrjDefaultValues.Where(p => p.IsnDocgroup == 40 && p.DefaultId == "TERM").ExecuteUpdate(p => p.SetProperty(v => v.Value, value)));

    [Fact]
    public async Task DocgroupIsCachedUntilARowOfItChanges()
    {
        await database.SeedAsync(db =>
        {
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 40; p.Due = "0.40."; });
            Database.Add<IPrjDefaultValue>(db, p => { p.IsnDocgroup = 40; p.DefaultId = "TERM"; p.Value = "10"; });
            Database.Add<IDgFileConstraint>(db, p => { p.IsnDocgroup = 40; p.Category = "Main"; });
        });
        var docgroups = database.Provider.GetRequiredService<DocgroupCachingService>();

        // Trace: loaded and cached both give 10, even though the row is set to 20 in between.
        // Invalidating the default values by docgroup key 40 then gives 20. After the row is set
        // to 30, invalidating the docgroup by its due code "0.40." gives 30.
        var loaded = await docgroups.GetDocgroupAsync("0.40.");
        await SetDefaultAsync("20");
        var cached = await docgroups.GetDocgroupAsync("0.40.");
        database.Invalidate(nameof(IPrjDefaultValue), 40L);
        var reloaded = await docgroups.GetDocgroupAsync("0.40.");
        await SetDefaultAsync("30");
        database.Invalidate(nameof(IDocgroupCl), "0.40.");
        var reloadedByCode = await docgroups.GetDocgroupAsync("0.40.");

        // The only constraint seeded has category Main, so the key list holds just that entry.
        Assert.Equal(["Main"], loaded.DgFileConstraintsByCategory.Keys);
        Assert.Equal("10", loaded.PrjDefaultValues.GetValue("TERM"));
        Assert.Equal("10", cached.PrjDefaultValues.GetValue("TERM"));
        Assert.Equal("20", reloaded.PrjDefaultValues.GetValue("TERM"));
        Assert.Equal("30", reloadedByCode.PrjDefaultValues.GetValue("TERM"));
    }

    [Fact]
    public async Task FileCategoriesAreCachedUntilACategoryChanges()
    {
        var categories = database.Provider.GetRequiredService<FileCategoryCachingService>();
        // The count taken before seeding may include categories from other tests sharing the
        // database, so the test compares counts rather than a fixed number.
        var before = (await categories.GetOrAddAsync()).Categories.Count;
        await database.SeedAsync(db => Database.Add<IFileCategoryCl>(db, p => { p.IsnLclassif = 4101; p.Weight = 1; }));

        var cached = (await categories.GetOrAddAsync()).Categories.Count;
        database.Invalidate(nameof(IFileCategoryCl), 4101L);
        var reloaded = (await categories.GetOrAddAsync()).Categories;

        Assert.Equal(before, cached);
        Assert.Contains(reloaded, p => p.IsnLclassif == 4101);
    }
}
