using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage;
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

    [Fact]
    public async Task CardRegisteredFromAProjectPutsTheProjectAtStageNine()
    {
        // User 5200 registers in the card 0.5200. (RegDoc, the first card function) the cards of
        // the docgroup 0.5200.1., whose project 5200003 at stage 7 it reads.
        await database.AddUserAsync(5200, "1");
        await database.SeedAsync(db =>
        {
            db.UserCards.Single(p => p.IsnLclassif == 5200).Funclist = "1";
            Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 5200; p.DueCard = "0.5200."; p.FuncNum = 1; p.Due = "0.5200.1."; p.Allowed = 1; });
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 5200005; p.Due = "ORG5200"; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Organization 5200"; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 5200001; p.Due = "0.5200."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 5200"; p.ClassifName = "Card 5200"; p.Deleted = 0; p.DueLinkOrganiz = "ORG5200"; });
            Database.Add<ISecurityCl>(db, p => { p.Securlevel = 5200; p.Weight = 5200; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 5200002; p.Due = "0.5200.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Drafts 5200"; p.Shablon = "{2}"; p.PrjShablon = "{2}"; p.PrjNumFlag = 1; p.DocnumberFlag = 1; p.AccessMode = 0; });
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 5200003; p.IsnPrjBatch = 5200003; p.PrjVersion = 1; p.CurrentFlag = 1; p.DueDocgroup = "0.5200.1."; p.PrjDate = new DateTime(2026, 12, 1); p.PrjStage = 7; p.IsnDocvid = 0; p.Securlevel = 5200; p.FreeNum = "5200"; p.PrjDocIsnNum = 5200; p.PrjYear = 2026; p.Annotat = "Answer 5200"; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 5200006; p.Due = "0.5200.2."; p.IsnHighNode = 5200001; p.IsNode = 1; p.ClassifName = "Person 5200"; p.Deleted = 0; });
            Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = 5200007; p.IsnPrj = 5200003; p.DuePerson = "0.5200.2."; p.IsAuthor = 1; p.IsMain = 1; p.CanManageExec = 1; });
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 5200; p.IsnPrj = 5200003; });
            // A link type of the direct kind, which the builder takes where no project link type
            // is found.
            Database.Add<ILinkCl>(db, p => { p.IsnLclassif = 5200004; p.IsnPareLink = 5200004; p.LinkDir = 1; p.Transparent = 0; p.Deleted = 0; });
        });
        // The builder reads link types as a whole table of the shared cache: the entry is dropped
        // before and after, so that it holds the row seeded here.
        var tableKeys = new[] { typeof(ILinkCl) }.Select(t => $"Table:{typeof(IDataContext).FullName}:{t.FullName}").ToArray();
        var appCache = database.BehindTheGate.GetRequiredService<IAppCache>();
        foreach (var key in tableKeys) appCache.Remove(key);
        try
        {
            // The host builds the card from the project and saves it as registered from it.
            await using var scope = database.BehindTheGate.CreateAsyncScope();
            var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("5200");
            var docRc = await scope.ServiceProvider.GetRequiredService<DocRcBuilder>().BuildDocRcAsync(new BuildDocRcArgs
            {
                DueDocgroup = "0.5200.1.", DocDate = new DateTime(2026, 12, 2), RegRcFromPrj = true, IsnLinkPrj = 5200003, PrjCopyParms = "ANNOTAT,SECURLEVEL",
            }, context);
            ((IDataContext)context.Db).SetAddedState(docRc);
            context.AddArgument(new CustomArgumentRegisterDocFromPrj { isnPrj = 5200003 });
            await scope.ServiceProvider.GetRequiredService<MutationPipeline>().ExecuteAsync(context);
        }
        finally
        {
            foreach (var key in tableKeys) appCache.Remove(key);
        }

        await using var check = database.Provider.CreateAsyncScope();
        var db = check.ServiceProvider.GetRequiredService<IDataContext>();
        var card = await db.DocRcs.AsNoTracking().SingleAsync(p => p.DueDocgroup == "0.5200.1.");
        var project = await db.PrjRcs.AsNoTracking().SingleAsync(p => p.IsnPrj == 5200003);
        Assert.Equal(("Answer 5200", (long?)5200), (card.Annotat, card.Securlevel));
        Assert.Equal(((long?)9, (long?)10), (project.PrjStage, project.IsnPrjStage));
    }

    [Fact]
    public async Task SignedProjectOfAnAutoRegisteringDocgroupIsRegistered()
    {
        var isnPrj = await SignAProjectOfAnAutoRegisteringDocgroupAsync(5700);

        await using var check = database.Provider.CreateAsyncScope();
        var db = check.ServiceProvider.GetRequiredService<IDataContext>();
        // After the signing, the card registered from the project is linked to it (kind 7) and
        // takes its signer; the project is at stage 9.
        var card = await db.DocRcs.AsNoTracking().SingleAsync(p => p.DueDocgroup == "0.5700.1.");
        var project = await db.PrjRcs.AsNoTracking().SingleAsync(p => p.IsnPrj == isnPrj);
        Assert.Equal("Answer 5700", card.Annotat);
        Assert.True(await db.RefLinks.AnyAsync(p => p.IsnRefDoc == card.IsnDoc && p.IsnLinkedDoc == isnPrj && p.KindLinkedDoc == 7));
        Assert.Equal("0.5700.2.", (await db.DocSigns.SingleAsync(p => p.IsnDoc == card.IsnDoc)).DuePerson);
        Assert.Equal(((AutoRegType?)AutoRegType.Auto, (long?)9, (long?)10), (project.AutoReg, project.PrjStage, project.IsnPrjStage));
    }

    [Fact]
    public async Task FailedAutoRegistrationIsUndoneAloneAndTheSigningIsSaved()
    {
        // After the draft is written, its docgroup stops taking projects (PrjNumFlag 0): the
        // registration saves the card, then the project's stage-9 save is refused (OTHER_71).
        var isnPrj = await SignAProjectOfAnAutoRegisteringDocgroupAsync(5800, async () =>
        {
            await database.SeedAsync(db => db.DocgroupCls.Single(p => p.IsnNode == 5800002).PrjNumFlag = 0);
            database.Invalidate(nameof(IDocgroupCl), "0.5800.1.");
        });

        await using var check = database.Provider.CreateAsyncScope();
        var db = check.ServiceProvider.GetRequiredService<IDataContext>();
        // The signing is saved; the card and whatever else the registration wrote are not, and the
        // failure is in the protocol.
        Assert.True(await db.PrjVisaSigns.AnyAsync(p => p.IsnPrj == isnPrj && p.SignType == VisaSignSignType.Signed));
        Assert.False(await db.DocRcs.AnyAsync(p => p.DueDocgroup == "0.5800.1."));
        Assert.NotEqual((long?)9, (await db.PrjRcs.SingleAsync(p => p.IsnPrj == isnPrj)).PrjStage);
        Assert.True(await db.Prots.AnyAsync(p => p.TableId == "P" && p.OperDescribe == "AUT" && p.RefIsn == isnPrj));
    }

    [Fact]
    public async Task RegisteredProjectsLinksMoveToTheCard()
    {
        // Before the signing, the draft is linked (type 6100004, with its pair) to the stored card
        // 6100007.
        var isnPrj = await SignAProjectOfAnAutoRegisteringDocgroupAsync(6100, () => database.SeedAsync(db =>
        {
            var isnPrj = db.PrjRcs.Single(p => p.DueDocgroup == "0.6100.1.").IsnPrj;
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 6100007; p.KindDoc = 3; p.DueDocgroup = "0.6100.1."; p.DocDate = new DateTime(2026, 12, 1); p.FreeNum = "6100007"; });
            Database.Add<IRefLink>(db, p => { p.IsnRefLink = 6100008; p.IsnRefDoc = isnPrj; p.KindDoc = 7; p.IsnLinkedDoc = 6100007; p.KindLinkedDoc = 3; p.IsnCllink = 6100004; p.Transparent = 0; p.Ordernum = 1; p.LinkedNum = "Order 6100007"; });
            Database.Add<IRefLink>(db, p => { p.IsnRefLink = 6100009; p.IsnRefDoc = 6100007; p.KindDoc = 3; p.IsnLinkedDoc = isnPrj; p.KindLinkedDoc = 7; p.IsnCllink = 6100004; p.Transparent = 0; p.Ordernum = 1; p.LinkedNum = "Draft 6100"; });
        }));

        await using var check = database.Provider.CreateAsyncScope();
        var db = check.ServiceProvider.GetRequiredService<IDataContext>();
        // The card is registered with a copy of the link (and its pair); the project, at stage 9,
        // loses the link and its pair, and keeps only the pair of the card's link to it.
        var card = await db.DocRcs.AsNoTracking().SingleAsync(p => p.DueDocgroup == "0.6100.1." && p.IsnDoc != 6100007);
        Assert.Equal((long?)9, (await db.PrjRcs.SingleAsync(p => p.IsnPrj == isnPrj)).PrjStage);
        Assert.True(await db.RefLinks.AnyAsync(p => p.IsnRefDoc == card.IsnDoc && p.KindDoc == 3 && p.IsnLinkedDoc == 6100007 && p.IsnCllink == 6100004));
        Assert.True(await db.RefLinks.AnyAsync(p => p.IsnRefDoc == 6100007 && p.IsnLinkedDoc == card.IsnDoc));
        Assert.Equal(card.IsnDoc, (await db.RefLinks.SingleAsync(p => p.IsnRefDoc == isnPrj && p.KindDoc == 7)).IsnLinkedDoc);
        Assert.False(await db.RefLinks.AnyAsync(p => p.IsnRefLink == 6100008 || p.IsnRefLink == 6100009));
    }

    /// <summary>
    /// User n (AddProject, the 29th right, and ExecProject, the 32nd) works in the author department
    /// 0.n.2. and registers in the card 0.n. the cards of the docgroup 0.n.1., which registers its
    /// projects automatically (a group of the organization's own documents, as a project's is).
    /// The user saves a draft of the docgroup as its author, then signs it; the draft's key.
    /// </summary>
    private async Task<long> SignAProjectOfAnAutoRegisteringDocgroupAsync(long n, Func<Task> beforeSigning = null)
    {
        await database.AddUserAsync(n, new string('0', 28) + "1001");
        await database.SeedAsync(db =>
        {
            db.UserCls.Single(p => p.IsnLclassif == n).DueDep = $"0.{n}.2.";
            db.UserCards.Single(p => p.IsnLclassif == n).Funclist = "1";
            Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = n; p.DueCard = $"0.{n}."; p.FuncNum = 1; p.Due = $"0.{n}.1."; p.Allowed = 1; });
            Database.Add<IUserRightDocgroup>(db, p => { p.IsnLclassif = n; p.FuncNum = 29; p.Due = $"0.{n}."; p.Allowed = 1; });
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = n * 1000 + 5; p.Due = $"ORG{n}"; p.IsNode = 1; p.Deleted = 0; p.ClassifName = $"Organization {n}"; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = n * 1000 + 1; p.Due = $"0.{n}."; p.IsNode = 1; p.CardFlag = 1; p.CardName = $"Card {n}"; p.ClassifName = $"Card {n}"; p.Deleted = 0; p.DueLinkOrganiz = $"ORG{n}"; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = n * 1000 + 6; p.Due = $"0.{n}.2."; p.IsnHighNode = n * 1000 + 1; p.IsNode = 1; p.ClassifName = $"Person {n}"; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = n * 1000 + 2; p.Due = $"0.{n}.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = $"Drafts {n}"; p.Shablon = "{2}"; p.PrjShablon = "{2}"; p.PrjNumFlag = 1; p.DocnumberFlag = 1; p.AccessMode = 0; p.PrjAutoReg = AutoRegType.Auto; });
            Database.Add<ISecurityCl>(db, p => { p.Securlevel = n; p.Weight = n; p.Deleted = 0; });
            Database.Add<ILinkCl>(db, p => { p.IsnLclassif = n * 1000 + 4; p.IsnPareLink = n * 1000 + 4; p.LinkDir = 1; p.Transparent = 0; p.Deleted = 0; });
        });
        var linkTypesKey = $"Table:{typeof(IDataContext).FullName}:{typeof(ILinkCl).FullName}";
        var appCache = database.BehindTheGate.GetRequiredService<IAppCache>();
        appCache.Remove(linkTypesKey);
        long isnPrj;
        try
        {
            // The draft is saved with its author, then signed by it.
            await Database.MutateAsync(database.BehindTheGate, n, db =>
            {
                var prjRc = Database.Add<IPrjRc>(db, p => { p.IsnPrj = -10001; p.DueDocgroup = $"0.{n}.1."; p.PrjDate = DateTime.Today; p.Securlevel = n; p.Annotat = $"Answer {n}"; });
                Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = -10002; p.IsnPrj = -10001; p.PrjRc = prjRc; p.DuePerson = $"0.{n}.2."; p.IsAuthor = 1; p.IsMain = 1; });
            });
            await using (var scope = database.Provider.CreateAsyncScope())
                isnPrj = (await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjRcs.SingleAsync(p => p.DueDocgroup == $"0.{n}.1.")).IsnPrj!.Value;
            if (beforeSigning != null)
                await beforeSigning();
            await Database.MutateAsync(database.BehindTheGate, n, db => Database.Add<IPrjVisaSign>(db, p =>
            {
                p.IsnPrjVisaSign = -10001; p.IsnPrj = isnPrj; p.Kind = VisaSignKind.Sign; p.DuePerson = $"0.{n}.2.";
                p.SignType = VisaSignSignType.Signed; p.RepDate = DateTime.UtcNow;
            }));
        }
        finally
        {
            appCache.Remove(linkTypesKey);
        }
        return isnPrj;
    }
}
