using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using LazyCache;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// The project builder's versions: a new version of a draft (its rows and visas copied) and
/// an earlier version restored, by a user who works with the project as its executor.
/// </summary>
[Collection(nameof(Database))]
public class ProjectVersionTests(Database database)
{
    /// <summary>The absolute rights with ExecProject (position 32) only.</summary>
    private static readonly string ExecProjectRights = new string('0', 31) + "1";

    /// <summary>
    /// A batch of three versions (the third current) of which the user of the given id may work
    /// with the current one, as the executor of its department; the ids are based on id * 100.
    /// </summary>
    private async Task SeedBatchAsync(long id)
    {
        await database.AddUserAsync(id, ExecProjectRights);
        var b = id * 100;
        string Due(int n) => $"0.{id}.{n}.";
        await database.SeedAsync(db =>
        {
            db.UserCls.Single(p => p.IsnLclassif == id).DueDep = Due(1);
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = b; p.Due = $"0.{id}."; p.IsNode = 1; p.RcType = 3; p.ClassifName = $"Projects {id}"; });
            foreach (var n in new[] { 1, 2, 3, 4 })
            {
                Database.Add<IDepartment>(db, p => { p.Due = Due(n); p.IsnNode = id * 10 + n; p.Deleted = 0; p.ClassifName = $"Person {n}"; });
            }
            foreach (var v in new[] { 1, 2, 3 })
            {
                Database.Add<IPrjRc>(db, p =>
                {
                    p.IsnPrj = b + v; p.IsnPrjBatch = b + 1; p.PrjVersion = v; p.CurrentFlag = v == 3 ? 1 : 0;
                    p.DueDocgroup = $"0.{id}."; p.PrjDate = new DateTime(2024, 3, v); p.FreeNum = $"P-{id}"; p.Annotat = $"Version {v}";
                    p.PrjStage = 1; p.IsnPrjStage = 1;
                });
            }
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = id; p.IsnPrj = b + 3; });
            Database.Add<IDgFileConstraint>(db, p => { p.IsnDocgroup = b; p.Category = "PRJ_RC"; p.Extensions = ".txt"; p.OneFile = 1; });
            Database.Add<IRefFile>(db, p =>
            {
                p.IsnRefFile = b + 1; p.IsnObject = b + 3; p.IsnRefDoc = b + 3; p.KindDoc = 7; p.RefFileType = 4; p.Name = "Text.txt"; p.Ordernum = 1;
                p.Contents = new Handle([4, 6, 1]);
            });
            Database.Add<IPrjExec>(db, p =>
            {
                p.IsnPrjExec = b + 1; p.IsnPrj = b + 3; p.DuePerson = Due(1); p.IsExec = 1; p.Ordernum = 1;
                p.CanWorkWithPrj = 1; p.CanManageSign = 1; p.CanManageProcess = 1; p.CanManageEndorse = 1;
            });
            Database.Add<IRubricCl>(db, p => { p.IsnNode = b + 1; p.Due = $"0.r{id}."; });
            Database.Add<IPrjRefRubric>(db, p => { p.IsnPrjRefRubric = b + 1; p.IsnRefPrj = b + 3; p.DueRubric = $"0.r{id}."; p.Ordernum = 1; });
            Database.Add<IPrjRefSend>(db, p => { p.IsnPrjRefSend = b + 1; p.IsnRefDoc = b + 3; p.DueDep = Due(2); p.Ordernum = 1; p.Note = "Send"; });
            // Person 2 passed the visa of versions 1 and 2; the copy takes the later one.
            Database.Add<IPrjVisaSign>(db, p =>
            {
                p.IsnPrjVisaSign = b + 1; p.IsnPrj = b + 1; p.DuePerson = Due(2); p.Kind = VisaSignKind.Pass; p.Weight = 1;
                p.RepDate = new DateTime(2024, 3, 1); p.RepText = "Agreed 1";
            });
            Database.Add<IPrjVisaSign>(db, p =>
            {
                p.IsnPrjVisaSign = b + 2; p.IsnPrj = b + 2; p.DuePerson = Due(2); p.Kind = VisaSignKind.Pass; p.Weight = 1;
                p.RepDate = new DateTime(2024, 3, 2); p.RepText = "Agreed 2";
            });
            // The current version is on the visa of person 3, and of person 4 as person 3's
            // secondary visa.
            Database.Add<IPrjVisaSign>(db, p =>
            {
                p.IsnPrjVisaSign = b + 3; p.IsnPrj = b + 3; p.DuePerson = Due(3); p.Kind = VisaSignKind.Visa; p.Weight = 2; p.Note = "Visa 3";
            });
            Database.Add<IPrjVisaSign>(db, p =>
            {
                p.IsnPrjVisaSign = b + 4; p.IsnPrj = b + 3; p.DuePerson = Due(4); p.Kind = VisaSignKind.Visa; p.Weight = 3; p.DuePersonParent = Due(3);
            });
        });
    }

    private async Task<T> BuildAsync<T>(long userId, Func<PrjRcBuilder, MiddlewareContextBase, Task<T>> build)
    {
        await using var scope = database.BehindTheGate.CreateAsyncScope();
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync(userId.ToString());
        try
        {
            return await build(scope.ServiceProvider.GetRequiredService<PrjRcBuilder>(), context);
        }
        finally
        {
            DropLinkClasses();
        }
    }

    /// <summary>
    /// The link classes were read whole into the shared table cache; drop it so that other tests
    /// that add link classes read the table anew.
    /// </summary>
    private void DropLinkClasses()
    {
        foreach (var provider in new[] { database.Provider, database.BehindTheGate })
        {
            provider.GetRequiredService<IAppCache>().Remove($"Table:{typeof(IDataContext).FullName}:{typeof(ILinkCl).FullName}");
        }
    }

    [Fact]
    public async Task NewVersionCopiesTheDraftsRowsVisasAndFiles()
    {
        await SeedBatchAsync(461);

        var prjRc = await BuildAsync(461, (builder, context) => builder.BuildPrjRcVersionAsync(46103, copySecondaryVisa: false,
            withoutFiles: null, withoutTempRc: false, isnPrjVisaSigns: [], context, copyAllVisa: true, copyAllOldVisa: true));

        Assert.Equal((46101L, 4L, 1L, "P-461", "Version 3"), (prjRc.IsnPrjBatch, prjRc.PrjVersion, prjRc.CurrentFlag, prjRc.FreeNum, prjRc.Annotat));
        Assert.Equal(3, prjRc.PrjRcVersions.Count);
        var exec = Assert.Single(prjRc.PrjExecs);
        Assert.Equal(("0.461.1.", 1L, 1L, 1L), (exec.DuePerson, exec.IsExec, exec.CanWorkWithPrj, exec.CanManageApproval));
        Assert.Equal("0.r461.", Assert.Single(prjRc.PrjRefRubrics).DueRubric);
        var send = Assert.Single(prjRc.PrjRefSends);
        Assert.Equal(("0.461.2.", "Send"), (send.DueDep, send.Note));
        // The file's copy is saved at once, on a temporary card, until the version is saved.
        var file = Assert.Single(prjRc.RefFiles);
        Assert.Equal(("Text.txt", 7L), (file.Name, file.RefFileType));
        Assert.True(file.IsnRefFile > 0);
        Assert.Equal([4, 6, 1], file.Contents.Data);

        // The passed visa of the earlier versions comes once, from version 2, with its reply and
        // that version's number; the current visa comes without its secondary one.
        var visas = prjRc.PrjVisaSigns.OrderBy(p => p.DuePerson).ToList();
        Assert.Equal(2, visas.Count);
        Assert.Equal(("0.461.2.", "Agreed 2", 2L), (visas[0].DuePerson, visas[0].RepText, visas[0].SysNote));
        Assert.Equal(("0.461.3.", VisaSignKind.Visa, "Visa 3"), (visas[1].DuePerson, visas[1].Kind, visas[1].Note));
    }

    [Fact]
    public async Task RestoredVersionBecomesTheNextCurrentOneAndACurrentOneIsNotRestored()
    {
        await SeedBatchAsync(462);

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(
            () => BuildAsync(462, (builder, context) => builder.RestorePrjRcAsync(46203, context)));
        Assert.Equal("OTHER_48", refused.GetCode());

        var prjRc = await BuildAsync(462, (builder, context) => builder.RestorePrjRcAsync(46201, context));

        Assert.Equal((46201L, 4L, 1L), (prjRc.IsnPrj, prjRc.PrjVersion, prjRc.CurrentFlag));
        Assert.Equal(" Restore: 1", prjRc.Note);
    }

    [Fact]
    public async Task ChosenVisasComeOnlyWhenPassedInAnEarlierVersionOrOfTheCurrentOne()
    {
        await SeedBatchAsync(463);

        // Chosen as earlier ones: the current version's unanswered visa of person 3. Chosen as
        // current ones: version 1's visa of person 2 and the secondary visa of person 4. Only the
        // last is a current visa; the others are not copied.
        var prjRc = await BuildAsync(463, (builder, context) => builder.BuildPrjRcVersionAsync(46303, copySecondaryVisa: true,
            withoutFiles: true, withoutTempRc: true, isnPrjVisaSigns: [46304, 46301], context, isnPrjVisaSignsOld: [46303]));

        var visa = Assert.Single(prjRc.PrjVisaSigns);
        Assert.Equal(("0.463.4.", "0.463.3."), (visa.DuePerson, visa.DuePersonParent));
    }

    [Fact]
    public async Task NewVersionAndRestoreLeaveOneCurrentVersionWithTheBatchsNumbers()
    {
        // A draft numbered by its logic: the docgroup 0.5301.1. numbers by the order number ("{2}")
        // and the organization's code; user 5301 (AddProject and ExecProject) is its author.
        await database.AddUserAsync(5301, new string('0', 28) + "1001");
        await database.SeedAsync(db =>
        {
            db.UserCls.Single(p => p.IsnLclassif == 5301).DueDep = "0.5301.2.";
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 5301000; p.Due = "ORG5301"; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Organization 5301"; });
            Database.Add<IUserRightDocgroup>(db, p => { p.IsnLclassif = 5301; p.FuncNum = 29; p.Due = "0.5301."; p.Allowed = 1; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 5301001; p.Due = "0.5301."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 5301"; p.ClassifName = "Card 5301"; p.Deleted = 0; p.DueLinkOrganiz = "ORG5301"; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 5301003; p.Due = "0.5301.2."; p.IsnHighNode = 5301001; p.IsNode = 1; p.ClassifName = "Person 5301"; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 5301002; p.Due = "0.5301.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Drafts 5301"; p.PrjShablon = "{2}"; p.DocnumberFlag = 1; p.PrjNumFlag = 1; });
        });
        await Database.MutateAsync(database.BehindTheGate, 5301, db =>
        {
            var draft = Database.Add<IPrjRc>(db, p => { p.IsnPrj = -10001; p.DueDocgroup = "0.5301.1."; p.PrjDate = DateTime.Today; p.Annotat = "Draft"; });
            Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = -10002; p.IsnPrj = -10001; p.PrjRc = draft; p.DuePerson = "0.5301.2."; p.IsAuthor = 1; p.IsMain = 1; });
        });
        var first = await ReadBatchAsync();
        Assert.NotNull(first[0].PrjDocNum);

        // A new version, built and saved in one operation, is the batch's only current version;
        // so is version 1 restored (its values from the builder), and a new version of the kind
        // New (its logic also takes the flag from the old version in a save of its own).
        await SaveAsync(async (builder, context) => ((IDataContext)context.Db).SetAddedState(await NewVersionAsync(builder, context)));
        AssertOneCurrent(await ReadBatchAsync(), 2);
        await SaveAsync(async (builder, context) =>
        {
            var restored = await builder.RestorePrjRcAsync(first[0].IsnPrj!.Value, context);
            var prjRc = ((IDataContext)context.Db).PrjRcs.Single(p => p.IsnPrj == restored.IsnPrj);
            (prjRc.CurrentFlag, prjRc.PrjVersion, prjRc.Note) = (restored.CurrentFlag, restored.PrjVersion, restored.Note);
        });
        AssertOneCurrent(await ReadBatchAsync(), 1);
        await SaveAsync(async (builder, context) =>
        {
            var version = await NewVersionAsync(builder, context);
            version.BusinessVersion = PrjRcBusinessVersion.New;
            ((IDataContext)context.Db).SetAddedState(version);
        });
        AssertOneCurrent(await ReadBatchAsync(), 3);

        Task<IPrjRc> NewVersionAsync(PrjRcBuilder builder, MiddlewareContextBase context) => builder.BuildPrjRcVersionAsync(first[0].IsnPrj!.Value,
            copySecondaryVisa: false, withoutFiles: true, withoutTempRc: true, isnPrjVisaSigns: [], context);

        async Task SaveAsync(Func<PrjRcBuilder, MiddlewareContextBase, Task> change)
        {
            await using var scope = database.BehindTheGate.CreateAsyncScope();
            var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("5301");
            await change(scope.ServiceProvider.GetRequiredService<PrjRcBuilder>(), context);
            await scope.ServiceProvider.GetRequiredService<MutationPipeline>().ExecuteAsync(context);
            DropLinkClasses();
        }

        void AssertOneCurrent(List<IPrjRc> batch, int current)
        {
            var prjRc = Assert.Single(batch, p => p.CurrentFlag == 1);
            Assert.Equal(batch[current - 1].IsnPrj, prjRc.IsnPrj);
            Assert.Equal((first[0].PrjDocNum, first[0].PrjDocIsnNum, first[0].PrjInnerNum, first[0].FreeNum),
                (prjRc.PrjDocNum, prjRc.PrjDocIsnNum, prjRc.PrjInnerNum, prjRc.FreeNum));
        }
    }

    /// <summary>The drafts of the docgroup 0.5301.1., in the order of their keys.</summary>
    private async Task<List<IPrjRc>> ReadBatchAsync()
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjRcs.Where(p => p.DueDocgroup == "0.5301.1.").OrderBy(p => p.IsnPrj).ToListAsync();
    }
}
