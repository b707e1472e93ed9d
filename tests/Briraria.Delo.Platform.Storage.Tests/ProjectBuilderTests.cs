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
}
