using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using LazyCache;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// The project builder (BUILD_PRJRC): a project built from a registration card by the copy
/// template, in an operation behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class ProjectBuilderTests(Database database)
{
    [Fact]
    public async Task ProjectFromACardCopiesByTheTemplateAndNeedsReadingTheCard()
    {
        await database.AddUserAsync(351, "0");
        await database.AddUserAsync(352, "0");
        await database.SeedAsync(db =>
        {
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 35101; p.Due = "0.351."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Projects 351"; });
            Database.Add<ILinkCl>(db, p => { p.IsnLclassif = 35101; p.IsnPareLink = 35101; p.Transparent = 0; p.Deleted = 0; });
            Database.Add<IDocRc>(db, p =>
            {
                p.IsnDoc = 35101; p.KindDoc = 3; p.DueDocgroup = "0.351."; p.DocDate = new DateTime(2024, 5, 6);
                p.Annotat = "Mark 351"; p.Consists = "Summary 351";
            });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 351; p.IsnDoc = 35101; });
        });
        var args = new BuildPrjRcArgs
        {
            DueDocgroup = "0.351.", DocDate = new DateTime(2024, 5, 7), IsnLinkDoc = 35101, IsnCllink = 35101,
            // Only the mark (position 0) is copied, not the summary (position 1).
            CopyShablon = "100000000000000", WithoutMainExec = true,
        };

        // A user who cannot read the card gets no project from it.
        await using (var scope = database.BehindTheGate.CreateAsyncScope())
        {
            var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("352");
            var refused = await Assert.ThrowsAsync<BusinessLogicException>(
                () => scope.ServiceProvider.GetRequiredService<PrjRcBuilder>().BuildPrjRcAsync(args, context));
            Assert.Equal("DOC_RC_NO_READ_RIGHT", refused.GetCode());
        }

        await using (var scope = database.BehindTheGate.CreateAsyncScope())
        {
            var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("351");
            var prjRc = await scope.ServiceProvider.GetRequiredService<PrjRcBuilder>().BuildPrjRcAsync(args, context);

            Assert.Equal(("0.351.", new DateTime(2024, 5, 7), 1L, 1L), (prjRc.DueDocgroup, prjRc.PrjDate, prjRc.PrjVersion, prjRc.CurrentFlag));
            Assert.Equal("Mark 351", prjRc.Annotat);
            Assert.Null(prjRc.Consists);
            var link = Assert.Single(prjRc.RefLinks);
            Assert.Equal((35101L, 3L, 7L, 35101L), (link.IsnLinkedDoc, link.KindLinkedDoc, link.KindDoc, link.IsnCllink));
            Assert.Empty(prjRc.PrjExecs);

            // The caller adds the built project to the operation, as the card's auto-registration
            // does with a built card; the pipeline maps no logic for projects yet, so the save is
            // refused and nothing reaches the database.
            ((IDataContext)context.Db).SetAddedState(prjRc);
            await Assert.ThrowsAnyAsync<Exception>(() => scope.ServiceProvider.GetRequiredService<MutationPipeline>().ExecuteAsync(context));
        }

        await using var check = database.Provider.CreateAsyncScope();
        Assert.False(await check.ServiceProvider.GetRequiredService<IDataContext>().PrjRcs.AnyAsync(p => p.DueDocgroup == "0.351."));

        // The link classes were read whole into the shared table cache; drop it so that other
        // tests that add link classes read the table anew.
        foreach (var provider in new[] { database.Provider, database.BehindTheGate })
        {
            provider.GetRequiredService<IAppCache>().Remove($"Table:{typeof(IDataContext).FullName}:{typeof(ILinkCl).FullName}");
        }
    }

    [Fact]
    public async Task CardBuiltFromAProjectTakesTheProjectsKindAndLink()
    {
        // User 1446 works in the card 0.1446.; the project's kind of document is 144609.
        await database.AddUserAsync(1446, "1");
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 144601; p.Due = "0.1446."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 1446"; p.ClassifName = "Card 1446"; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 144602; p.Due = "0.1446.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Orders 1446"; p.Shablon = "{2}"; p.AccessMode = 0; });
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 144603; p.DueDocgroup = "0.1446.1."; p.PrjDate = new DateTime(2026, 12, 1); p.PrjStage = 1; p.IsnDocvid = 144609; p.Annotat = "Order 1446"; });
            Database.Add<ILinkCl>(db, p => { p.IsnLclassif = 144604; p.IsnPareLink = 144604; p.LinkDir = 1; p.LinkType = LinkType.Project; p.Transparent = 0; p.Deleted = 0; });
        });
        // The builder reads the link types as a whole table of the shared cache: the entry is
        // dropped before and after, so that it holds the row seeded here and no other test reads
        // it stale.
        var linkTypesKey = $"Table:{typeof(IDataContext).FullName}:{typeof(ILinkCl).FullName}";
        var appCache = database.BehindTheGate.GetRequiredService<IAppCache>();
        appCache.Remove(linkTypesKey);
        try
        {
            await using var scope = database.BehindTheGate.CreateAsyncScope();
            var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("1446");
            var docRc = await scope.ServiceProvider.GetRequiredService<DocRcBuilder>().BuildDocRcAsync(
                new BuildDocRcArgs { DueDocgroup = "0.1446.1.", DocDate = new DateTime(2026, 12, 2), RegRcFromPrj = true, IsnLinkPrj = 144603 }, context);

            Assert.Equal(144609, docRc.IsnDocvid);
            var link = Assert.Single(docRc.RefLinks);
            Assert.Equal((144603L, 144604L), (link.IsnLinkedDoc, link.IsnCllink));
            // The link's owner is the project, read by its key and kind.
            Assert.Equal(("0.1446.1.", new DateTime(2026, 12, 1)), (link.LinkedOwner.DueDocgroup, link.LinkedOwner.DocDate));
        }
        finally
        {
            appCache.Remove(linkTypesKey);
        }
    }
}
