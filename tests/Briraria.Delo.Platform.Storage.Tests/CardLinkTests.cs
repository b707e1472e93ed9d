using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Links between registration cards saved through the mutation pipeline behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class CardLinkTests(Database database)
{
    [Fact]
    public async Task LinkBetweenTwoCardsGetsItsPairAndNeedsTheLinkRight()
    {
        // User 221 reads the card and holds the link right (21) for its docgroup in his home card;
        // user 222 reads it too but holds no card rights.
        await database.AddUserAsync(221, "0");
        await database.AddUserAsync(222, "0");
        await database.SeedAsync(db =>
        {
            db.UserCards.Single(p => p.IsnLclassif == 221).Funclist = new string('0', 20) + "1";
            Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 221; p.DueCard = "0.221."; p.FuncNum = 21; p.Due = "0.221.1."; p.Allowed = 1; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 22105; p.Due = "0.221.1."; p.IsNode = 1; p.RcType = 1; p.ClassifName = "Letters 221"; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 22101; p.KindDoc = 1; p.DueDocgroup = "0.221.1."; p.FreeNum = "221/1"; p.DocDate = new DateTime(2026, 12, 1); });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 22102; p.KindDoc = 1; p.DueDocgroup = "0.221.1."; p.FreeNum = "221/2"; p.DocDate = new DateTime(2026, 12, 2); });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 221; p.IsnDoc = 22101; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 222; p.IsnDoc = 22101; });
            Database.Add<ILinkCl>(db, p => { p.IsnLclassif = 22103; p.IsnPareLink = 22103; p.Transparent = 0; p.Deleted = 0; });
        });
        // The pair of link types points at each other: the second one comes after the first.
        await database.SeedAsync(db => Database.Add<ILinkCl>(db, p => { p.IsnLclassif = 22104; p.IsnPareLink = 22103; p.Transparent = 1; p.Deleted = 0; }));
        await database.SeedAsync(db => db.AsQueryable<ILinkCl>().Single(p => p.IsnLclassif == 22103).IsnPareLink = 22104);
        void Link(IDataContext db) => Database.Add<IRefLink>(db, p => { p.IsnRefLink = -10001; p.IsnRefDoc = 22101; p.KindDoc = 1; p.IsnLinkedDoc = 22102; p.KindLinkedDoc = 1; p.IsnCllink = 22103; });

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 222, Link));
        Assert.Equal("NO_RIGHT", refused.GetCode());

        await Database.MutateAsync(database.BehindTheGate, 221, Link);

        await using var scope = database.Provider.CreateAsyncScope();
        var links = await scope.ServiceProvider.GetRequiredService<IDataContext>().AsQueryable<IRefLink>()
            .Where(p => p.IsnRefDoc == 22101 || p.IsnRefDoc == 22102).ToListAsync();
        Assert.Equal(2, links.Count);
        var link = links.Single(p => p.IsnRefDoc == 22101);
        Assert.True(link.IsnRefLink > 0);
        Assert.Equal(0, link.Transparent);
        Assert.StartsWith("221/2", link.LinkedNum);
        // The pair points back, with the pair link type and that type's default transparency.
        var pair = links.Single(p => p.IsnRefDoc == 22102);
        Assert.Equal(22101, pair.IsnLinkedDoc);
        Assert.Equal(1, pair.KindLinkedDoc);
        Assert.Equal(22104, pair.IsnCllink);
        Assert.Equal(1, pair.Transparent);
        Assert.NotEqual(link.IsnRefLink, pair.IsnRefLink);
    }
}
