using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using LazyCache;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// The card helper's rules that come from its base (BasePrjDocHelperService).
/// </summary>
[Collection(nameof(Database))]
public class HelperTests(Database database)
{
    [Fact]
    public async Task CardHelperLinkGetsItsPair()
    {
        // User 341 reads the card and holds the link right (21) for its docgroup.
        await database.AddUserAsync(341, "0");
        await database.SeedAsync(db =>
        {
            db.UserCards.Single(p => p.IsnLclassif == 341).Funclist = new string('0', 20) + "1";
            Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 341; p.DueCard = "0.341."; p.FuncNum = 21; p.Due = "0.341.1."; p.Allowed = 1; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 34105; p.Due = "0.341.1."; p.IsNode = 1; p.RcType = 1; p.ClassifName = "Letters 341"; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 34101; p.KindDoc = 1; p.DueDocgroup = "0.341.1."; p.FreeNum = "341/1"; p.DocDate = new DateTime(2026, 12, 1); });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 34102; p.KindDoc = 1; p.DueDocgroup = "0.341.1."; p.FreeNum = "341/2"; p.DocDate = new DateTime(2026, 12, 2); });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 341; p.IsnDoc = 34101; });
            Database.Add<ILinkCl>(db, p => { p.IsnLclassif = 34103; p.IsnPareLink = 34103; p.Transparent = 0; p.Deleted = 0; });
        });
        await database.SeedAsync(db => Database.Add<ILinkCl>(db, p => { p.IsnLclassif = 34104; p.IsnPareLink = 34103; p.Transparent = 0; p.Deleted = 0; }));
        await database.SeedAsync(db => db.AsQueryable<ILinkCl>().Single(p => p.IsnLclassif == 34103).IsnPareLink = 34104);

        // The card helper adds the link as the card builder does, in an operation of the
        // pipeline behind the licence gate.
        // The helper reads the link types as a whole table of the shared cache: the entry is
        // dropped before and after, so that it holds the rows seeded here and no other test
        // reads them stale.
        var linkTypesKey = $"Table:{typeof(IDataContext).FullName}:{typeof(ILinkCl).FullName}";
        var appCache = database.BehindTheGate.GetRequiredService<IAppCache>();
        appCache.Remove(linkTypesKey);
        try
        {
            await using var scope = database.BehindTheGate.CreateAsyncScope();
            var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("341");
            var db = (IDataContext)context.Db;
            var helper = scope.ServiceProvider.GetRequiredService<DataContextHelperService>();
            helper.Init(context);
            var card = await db.AsQueryable<IDocRc>().SingleAsync(p => p.IsnDoc == 34101);
            var linked = await db.AsQueryable<IDocRc>().AsNoTracking().SingleAsync(p => p.IsnDoc == 34102);

            var link = await helper.DocRcHelper(card).AppendRefLinkAsync(34103, linked, null, null);

            // The base fills the pair: the other card, the pair link type and its transparency.
            Assert.Equal(34102, link.PareLink.IsnRefDoc);
            Assert.Equal(34104, link.PareLink.IsnCllink);
            Assert.Equal(0, link.SetTransparentPare);
            Assert.Equal(1, link.Ordernum);
            Assert.StartsWith("341/2", link.LinkedNum);
            Assert.Same(link, card.RefLinks.Single());
        }
        finally
        {
            appCache.Remove(linkTypesKey);
        }
    }
}
