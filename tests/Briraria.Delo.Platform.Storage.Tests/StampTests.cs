using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Preview;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Preview documents: the corner stamp that the clean copy puts into a project's document, loaded
/// by the module's stamp loader as the host resolves it.
/// </summary>
[Collection(nameof(Database))]
public class StampTests(Database database)
{
    [Fact]
    public async Task StampIsTheDepartmentsOwnThenItsParentsThenTheDocgroups()
    {
        // A card 0.321. with a head (whose post has a stamp of its own, "<duty>#post") and a clerk
        // (no stamp: the card's, by its name), and a docgroup with a stamp of its own.
        await database.AddUserAsync(321, "1");
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 321001; p.Due = "0.321."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 321"; p.ClassifName = "Card 321"; p.Deleted = 0; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 321002; p.Due = "0.321.1."; p.IsNode = 0; p.IsnHighNode = 321001; p.ClassifName = "Head 321"; p.Duty = "Director 321"; p.Deleted = 0; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 321003; p.Due = "0.321.2."; p.IsNode = 0; p.IsnHighNode = 321001; p.ClassifName = "Clerk 321"; p.Duty = "Clerk 321"; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 321004; p.Due = "0.321.3."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Orders 321"; p.AccessMode = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 321005; p.Due = "0.321.4."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Letters 321"; p.AccessMode = 0; });
            // The post's stamp must be a .png: a .jpg of the same description does not count.
            Database.Add<IDocTemplates>(db, p => { p.IsnTemplate = 321010; p.NameTemplate = "stamp_corner_321a.jpg"; p.Description = "Director 321#post"; p.Filecontents = new Handle([9]); });
            Database.Add<IDocTemplates>(db, p => { p.IsnTemplate = 321011; p.NameTemplate = "stamp_corner_321b.png"; p.Description = "Director 321#post"; p.Filecontents = new Handle([1, 2]); });
            Database.Add<IDocTemplates>(db, p => { p.IsnTemplate = 321012; p.NameTemplate = "stamp_corner_321c.png"; p.Description = "Card 321"; p.Filecontents = new Handle([3]); });
            Database.Add<IDocTemplates>(db, p => { p.IsnTemplate = 321013; p.NameTemplate = "stamp_corner_321d.png"; p.Description = "Orders 321"; p.Filecontents = new Handle([4]); });
            // Not a corner stamp, though named as the clerk's post.
            Database.Add<IDocTemplates>(db, p => { p.IsnTemplate = 321014; p.NameTemplate = "letter_321.png"; p.Description = "Clerk 321"; p.Filecontents = new Handle([5]); });
        });

        await using var scope = database.Provider.CreateAsyncScope();
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateQueryContextAsync<IPrjRc>("321");
        scope.ServiceProvider.GetRequiredService<DataContextHelperService>().Init(context);
        var loader = scope.ServiceProvider.GetRequiredService<StampLoader>();

        async Task<byte[]> StampAsync(string due, string docgroup)
        {
            await using var stream = await loader.GetStampAsync(due, docgroup, context);
            using var copy = new MemoryStream();
            await stream.CopyToAsync(copy);
            return copy.ToArray();
        }

        Assert.Equal(new byte[] { 1, 2 }, await StampAsync("0.321.1.", "0.321.3."));
        Assert.Equal(new byte[] { 3 }, await StampAsync("0.321.2.", "0.321.3."));
        Assert.Equal(new byte[] { 4 }, await StampAsync(null, "0.321.3."));
        // No stamp anywhere: an empty stream.
        Assert.Empty(await StampAsync(null, "0.321.4."));
    }
}
