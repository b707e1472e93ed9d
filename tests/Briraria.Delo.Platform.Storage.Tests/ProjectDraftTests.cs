using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Project drafts (PrjRc) and their executors saved through the mutation pipeline behind the
/// licence gate.
/// </summary>
[Collection(nameof(Database))]
public class ProjectDraftTests(Database database)
{
    /// <summary>
    /// Both users work in the card 0.{id}., which is linked to an organization; the docgroup 0.{id}.1. numbers
    /// drafts by the order number ("{2}", the organization code form of the registration
    /// number) and demands unique free numbers. Only the first user holds AddProject (the 29th
    /// right) for the docgroup; both hold ExecProject (the 32nd), and the first works in the
    /// department 0.{id}.2., the author of the drafts.
    /// </summary>
    private async Task SeedAsync(long id)
    {
        await database.AddUserAsync(id, new string('0', 28) + "1001");
        await database.AddUserAsync(id + 1, new string('0', 28) + "1001");
        await database.SeedAsync(db =>
        {
            db.UserCls.Single(p => p.IsnLclassif == id).DueDep = $"0.{id}.2.";
            db.SetDeletedState(db.UserCards.Single(p => p.IsnLclassif == id + 1));
            Database.Add<IUserCard>(db, p => { p.IsnLclassif = id + 1; p.Due = $"0.{id}."; p.HomeCard = 1; });
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = id * 1000; p.Due = $"ORG{id}"; p.IsNode = 1; p.Deleted = 0; p.ClassifName = $"Organization {id}"; });
            Database.Add<IUserRightDocgroup>(db, p => { p.IsnLclassif = id; p.FuncNum = 29; p.Due = $"0.{id}."; p.Allowed = 1; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = id * 1000 + 1; p.Due = $"0.{id}."; p.IsNode = 1; p.CardFlag = 1; p.CardName = $"Card {id}"; p.ClassifName = $"Card {id}"; p.Deleted = 0; p.DueLinkOrganiz = $"ORG{id}"; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = id * 1000 + 3; p.Due = $"0.{id}.2."; p.IsnHighNode = id * 1000 + 1; p.IsNode = 1; p.ClassifName = $"Person {id}"; p.Deleted = 0; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = id * 1000 + 4; p.Due = $"0.{id}.4."; p.IsnHighNode = id * 1000 + 1; p.IsNode = 1; p.ClassifName = $"Person {id} 4"; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = id * 1000 + 2; p.Due = $"0.{id}.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = $"Drafts {id}"; p.PrjShablon = "{2}"; p.DocnumberFlag = 1; p.PrjNumFlag = 1; p.PrjTestUniqFlag = 1; });
        });
    }

    private static Action<IDataContext> Draft(long id, string freeNum = null) => db =>
    {
        var prjRc = Database.Add<IPrjRc>(db, p => { p.IsnPrj = -10001; p.DueDocgroup = $"0.{id}.1."; p.PrjDate = DateTime.Today; p.FreeNum = freeNum; p.Annotat = "Draft"; });
        Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = -10002; p.IsnPrj = -10001; p.PrjRc = prjRc; p.DuePerson = $"0.{id}.2."; p.IsAuthor = 1; p.IsMain = 1; });
    };

    [Fact]
    public async Task DraftTakesItsKeyBatchVersionAndNumbersFromTheLogic()
    {
        await SeedAsync(881);

        await Database.MutateAsync(database.BehindTheGate, 881, Draft(881));

        await using var scope = database.Provider.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<IDataContext>();
        var prjRc = await db.PrjRcs.SingleAsync(p => p.DueDocgroup == "0.881.1.");
        var autonum = await db.AutonumCtrls.SingleAsync(p => p.TabName == nameof(IPrjRc));
        // The key from seq_docprj_rc starts its own batch as version 1, current; the order number
        // is the first of the docgroup and the free number its template's; the registration
        // number is the organization's code and the counter's next value, which the counter keeps.
        Assert.True(prjRc.IsnPrj > 0);
        Assert.Equal(prjRc.IsnPrj, prjRc.IsnPrjBatch);
        Assert.Equal(1, prjRc.PrjVersion);
        Assert.Equal(1, prjRc.CurrentFlag);
        Assert.Equal(1, prjRc.OrderNum);
        Assert.Equal("1", prjRc.FreeNum);
        Assert.Equal(DateTime.Today.Year, prjRc.PrjYear);
        Assert.Equal(autonum.Value, prjRc.PrjDocIsnNum);
        Assert.Equal("ORG881" + autonum.Value.ToString().PadLeft(9, '0'), prjRc.PrjDocNum);
        Assert.Equal(PrjRcBusinessVersion.Cls, prjRc.BusinessVersion);
        // The executor row went through its own logic: its key from seq_prj_exec, and the author
        // holds every management right.
        var prjExec = await db.PrjExecs.SingleAsync(p => p.IsnPrj == prjRc.IsnPrj);
        Assert.True(prjExec.IsnPrjExec > 0);
        Assert.Equal(1, prjExec.IsExec);
        Assert.Equal(1, prjExec.CanManageExec);
    }

    [Fact]
    public async Task DraftIsRefusedWithoutTheAddProjectRightForItsDocgroup()
    {
        await SeedAsync(883);

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 884, Draft(883)));
        Assert.Equal("OTHER_7", refused.GetCode());

        await using var scope = database.Provider.CreateAsyncScope();
        Assert.False(await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjRcs.AnyAsync(p => p.DueDocgroup == "0.883.1."));
    }

    [Fact]
    public async Task DuplicateFreeNumberIsRefusedWhereTheDocgroupDemandsUniqueness()
    {
        await SeedAsync(885);
        await Database.MutateAsync(database.BehindTheGate, 885, Draft(885, "A-1"));

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 885, Draft(885, "A-1")));
        Assert.Equal("OTHER_20", refused.GetCode());

        await using var scope = database.Provider.CreateAsyncScope();
        Assert.Equal(1, await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjRcs.CountAsync(p => p.DueDocgroup == "0.885.1."));
    }

    [Fact]
    public async Task DraftWithoutThePlanDateItsDocgroupDemandsIsRefused()
    {
        await SeedAsync(5950);
        await database.SeedAsync(db => Database.Add<IPrjDefaultValue>(db, p => { p.IsnDocgroup = 5950002; p.DefaultId = "TERM_EXEC_M"; p.Value = "1"; }));

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 5950, Draft(5950)));
        Assert.Equal(("PRJ_MANDATORY_RULE", "Prj mandatory rule: TERM_EXEC_M"), (refused.GetCode(), refused.Message));
    }

    [Fact]
    public async Task ExecutorIsAddedToAStoredDraftOnlyByAnExecutorWhoManagesExecutors()
    {
        await SeedAsync(887);
        await Database.MutateAsync(database.BehindTheGate, 887, Draft(887));
        long isnPrj;
        await using (var scope = database.Provider.CreateAsyncScope())
            isnPrj = (await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjRcs.SingleAsync(p => p.DueDocgroup == "0.887.1.")).IsnPrj!.Value;
        // The second user reads the draft but is none of its executors.
        await database.SeedAsync(db => Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 888; p.IsnPrj = isnPrj; }));
        void AddExecutor(IDataContext db) => Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = -10001; p.IsnPrj = isnPrj; p.DuePerson = "0.887.4."; });

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 888, AddExecutor));
        Assert.Equal("OTHER_4", refused.GetCode());

        // The author's department manages the executors: the row takes its key and is an executor,
        // and the draft stays the current one of its batch.
        await Database.MutateAsync(database.BehindTheGate, 887, AddExecutor);

        await using var check = database.Provider.CreateAsyncScope();
        var db = check.ServiceProvider.GetRequiredService<IDataContext>();
        var added = await db.PrjExecs.SingleAsync(p => p.IsnPrj == isnPrj && p.DuePerson == "0.887.4.");
        Assert.True(added.IsnPrjExec > 0);
        Assert.Equal(1, added.IsExec);
        Assert.Equal(1, (await db.PrjRcs.SingleAsync(p => p.IsnPrj == isnPrj)).CurrentFlag);
    }

    [Fact]
    public async Task EditedDraftStaysTheCurrentOneWithItsNumbers()
    {
        await SeedAsync(889);
        await Database.MutateAsync(database.BehindTheGate, 889, Draft(889));

        await Database.MutateAsync(database.BehindTheGate, 889, db => db.PrjRcs.Single(p => p.DueDocgroup == "0.889.1.").Annotat = "Edited");

        await using var scope = database.Provider.CreateAsyncScope();
        var prjRc = await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjRcs.SingleAsync(p => p.DueDocgroup == "0.889.1.");
        Assert.Equal("Edited", prjRc.Annotat);
        Assert.Equal(1, prjRc.CurrentFlag);
        Assert.Equal(1, prjRc.PrjVersion);
        Assert.Equal("1", prjRc.FreeNum);
        Assert.StartsWith("ORG889", prjRc.PrjDocNum);
    }

    [Fact]
    public async Task DraftOfThePrefixAndYearFormLosesTheZeroPaddingOfItsNumber()
    {
        await SeedAsync(893);
        await database.SeedAsync(db =>
        {
            // The docgroup's registration number is its prefix "0" and the year (the digit 0 at
            // the template's place of the form; "{2}" gives the free number); the counter's next
            // value is 7.
            var docgroup = db.DocgroupCls.Single(p => p.Due == "0.893.1.");
            docgroup.PrjShablon = "{0}{2}";
            docgroup.ClfValue = "0";
            db.AutonumCtrls.Single(p => p.TabName == nameof(IPrjRc)).Value = 6;
        });

        // The draft comes with its year, which the year form reads.
        await Database.MutateAsync(database.BehindTheGate, 893, db =>
        {
            var prjRc = Database.Add<IPrjRc>(db, p => { p.IsnPrj = -10001; p.DueDocgroup = "0.893.1."; p.PrjDate = DateTime.Today; p.PrjYear = DateTime.Today.Year; p.Annotat = "Draft"; });
            Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = -10002; p.IsnPrj = -10001; p.PrjRc = prjRc; p.DuePerson = "0.893.2."; p.IsAuthor = 1; p.IsMain = 1; });
        });

        await using var scope = database.Provider.CreateAsyncScope();
        var prjRc = await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjRcs.SingleAsync(p => p.DueDocgroup == "0.893.1.");
        // "0", the year's last two digits and "000000007" lose the padding.
        Assert.Equal(7, prjRc.PrjDocIsnNum);
        Assert.Equal("0" + DateTime.Today.ToString("yy") + "7", prjRc.PrjDocNum);
    }

    [Fact]
    public async Task DraftsOfADocgroupWithAnOffsetAreNumberedInTurn()
    {
        await SeedAsync(897);
        // The docgroup adds 1000 to the projects' counter, whose next value is 7.
        await database.SeedAsync(db =>
        {
            db.DocgroupCls.Single(p => p.Due == "0.897.1.").ClfValue = "1000";
            db.AutonumCtrls.Single(p => p.TabName == nameof(IPrjRc)).Value = 6;
        });

        await Database.MutateAsync(database.BehindTheGate, 897, Draft(897));
        await Database.MutateAsync(database.BehindTheGate, 897, Draft(897));

        await using var scope = database.Provider.CreateAsyncScope();
        var numbers = await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjRcs.Where(p => p.DueDocgroup == "0.897.1.").Select(p => p.PrjDocIsnNum).ToListAsync();
        Assert.Equal([1007L, 1008L], numbers.Order());
    }

    [Fact]
    public async Task DraftOfATemplateWithoutTheOrderNumberKeepsItsExecutor()
    {
        await SeedAsync(895);
        // The docgroup's template holds no order number ("{2}", whose numbering reads carried
        // the draft's key into the executor by the way); its registration number is the prefix
        // "0" and the year.
        await database.SeedAsync(db =>
        {
            var docgroup = db.DocgroupCls.Single(p => p.Due == "0.895.1.");
            docgroup.PrjShablon = "{0}";
            docgroup.ClfValue = "0";
        });

        await Database.MutateAsync(database.BehindTheGate, 895, db =>
        {
            var prjRc = Database.Add<IPrjRc>(db, p => { p.IsnPrj = -10001; p.DueDocgroup = "0.895.1."; p.PrjDate = DateTime.Today; p.PrjYear = DateTime.Today.Year; p.Annotat = "Draft"; });
            Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = -10002; p.IsnPrj = -10001; p.PrjRc = prjRc; p.DuePerson = "0.895.2."; p.IsAuthor = 1; p.IsMain = 1; });
        });

        // The executor, saved together with the draft, follows the draft's real key.
        await using var scope = database.Provider.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<IDataContext>();
        var prjRc = await db.PrjRcs.SingleAsync(p => p.DueDocgroup == "0.895.1.");
        Assert.True(prjRc.IsnPrj > 0);
        var prjExec = await db.PrjExecs.SingleAsync(p => p.IsnPrj == prjRc.IsnPrj);
        Assert.Equal("0.895.2.", prjExec.DuePerson);
        Assert.True(prjExec.IsnPrjExec > 0);
    }

    [Fact]
    public async Task DraftIsLinkedToOneDossierAndNotWhileFillingANomenclature()
    {
        await SeedAsync(891);
        await database.SeedAsync(db =>
        {
            // The first user works with the dossiers (the 14th right) of the archive department,
            // which owns the dossier 891006.
            db.UserCls.Single(p => p.IsnLclassif == 891).DeloRights = new string('0', 13) + "1" + new string('0', 14) + "1001";
            Database.Add<IDepartment>(db, p => { p.IsnNode = 891005; p.Due = "0.D891."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Archive"; });
            Database.Add<IUserDep>(db, p => { p.IsnLclassif = 891; p.FuncNum = 14; p.Due = "0.D891."; p.Deep = 0; p.Allowed = 1; });
            Database.Add<IDossier>(db, p => { p.IsnDossier = 891006; p.DueOwner = "0.D891."; p.DossierDate = DateTime.Today; p.FreeNum = "AR-1"; p.Title = "Drafts"; });
            Database.Add<IDosAcl>(db, p => { p.IsnDosAcl = 891007; p.IsnDossier = 891006; p.DueDep = "0.D891."; p.OwnerFlag = 1; p.Rights = "ULA"; });
            Database.Add<IDossier>(db, p => { p.IsnDossier = 891008; p.DueOwner = "0.D891."; p.DossierDate = DateTime.Today; p.FreeNum = "AR-2"; p.Title = "Drafts 2"; });
            Database.Add<IDosAcl>(db, p => { p.IsnDosAcl = 891009; p.IsnDossier = 891008; p.DueDep = "0.D891."; p.OwnerFlag = 1; p.Rights = "ULA"; });
        });
        await Database.MutateAsync(database.BehindTheGate, 891, Draft(891));
        await database.SeedAsync(db => db.PrjRcs.Single(p => p.DueDocgroup == "0.891.1.").IsnNomenkl = 891);
        long isnPrj;
        await using (var scope = database.Provider.CreateAsyncScope())
            isnPrj = (await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjRcs.SingleAsync(p => p.DueDocgroup == "0.891.1.")).IsnPrj!.Value;
        Action<IDataContext> Link(long isnDossier = 891006) => db => Database.Add<IDosPrj>(db, p => { p.IsnDosPrj = -10001; p.IsnDossier = isnDossier; p.IsnPrj = isnPrj; });

        // A draft that already files its documents by a nomenclature is refused.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 891, Link()));
        Assert.Equal("OTHER_132", refused.GetCode());

        // Without it, the link is saved with its own key.
        await database.SeedAsync(db => db.PrjRcs.Single(p => p.IsnPrj == isnPrj).IsnNomenkl = null);
        await Database.MutateAsync(database.BehindTheGate, 891, Link());

        await using var check = database.Provider.CreateAsyncScope();
        var link = await check.ServiceProvider.GetRequiredService<IDataContext>().DosPrjs.SingleAsync(p => p.IsnPrj == isnPrj);
        Assert.True(link.IsnDosPrj > 0);
        Assert.Equal(891006, link.IsnDossier);

        // A link to a second dossier is refused by the link's own check.
        var doubled = await Assert.ThrowsAsync<InvalidOperationException>(() => Database.MutateAsync(database.BehindTheGate, 891, Link(891008)));
        Assert.Equal(Model.Localization.SystemErrors.DOSPRJ_DOUBLE_PRJ, doubled.Message);
    }
}
