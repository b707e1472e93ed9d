using System.Security.Claims;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage.Middleware;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Dossiers saved through the mutation pipeline behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class DossierTests(Database database)
{
    // Absolute rights by position: 13 add dossiers.
    private static readonly string AddDossier = new string('0', 12) + "1";

    [Fact]
    public async Task NewDossierIsNumberedAndOwnedByItsDepartment()
    {
        await database.AddUserAsync(131, AddDossier + "1");
        await database.AddUserAsync(132, "1");
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 131001; p.Due = "0.D131."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Archive"; p.DepartmentIndex = "AR"; p.NumcreationFlag = 1; });
            // The right to add dossiers holds for that department.
            Database.Add<IUserDep>(db, p => { p.IsnLclassif = 131; p.FuncNum = 13; p.Due = "0.D131."; p.Deep = 0; p.Allowed = 1; });
            // So does the right to work with them (14), by which its owner edits it.
            Database.Add<IUserDep>(db, p => { p.IsnLclassif = 131; p.FuncNum = 14; p.Due = "0.D131."; p.Deep = 0; p.Allowed = 1; });
        });
        var date = new DateTime(2024, 3, 5);
        void AddDossierOf(IDataContext db) => Database.Add<IDossier>(db, p => { p.IsnDossier = -10001; p.DueOwner = "0.D131."; p.DossierDate = date; p.Title = "Contracts"; });

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 132, AddDossierOf));
        await Database.MutateAsync(database.BehindTheGate, 131, AddDossierOf);

        Assert.Equal("NO_RIGHT", refused.GetCode());
        var dossier = await ReadAsync(db => db.Dossiers.AsNoTracking().SingleAsync(p => p.DueOwner == "0.D131."));
        var acls = await ReadAsync(db => db.DosAcls.AsNoTracking().Where(p => p.IsnDossier == dossier.IsnDossier).ToListAsync());
        // The first dossier of the department's numbering gets number 1, and its number is made of
        // the department's index, the number and the date.
        Assert.Equal((1L, $"AR-1-{date:d}", $"AR-1-{date:d}".ToUpper()), (dossier.OrderNum, dossier.FreeNum, dossier.FreeNumSearch));
        var owner = Assert.Single(acls);
        Assert.Equal(("0.D131.", 1L, "ULA", 0L), (owner.DueDep, owner.OwnerFlag, owner.Rights, owner.FolderFlag));

        // A number changed later is searched by as it is now.
        await Database.MutateAsync(database.BehindTheGate, 131, db => db.Dossiers.Single(p => p.IsnDossier == dossier.IsnDossier).FreeNum = "ar-7");
        Assert.Equal("AR-7", await ReadAsync(db => db.Dossiers.Where(p => p.IsnDossier == dossier.IsnDossier).Select(p => p.FreeNumSearch).SingleAsync()));
    }

    [Fact]
    public async Task GivenNumberReservedForAnotherYearIsRefused()
    {
        await database.AddUserAsync(1447, AddDossier);
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 144701; p.Due = "0.D1447."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Archive 1447"; p.DepartmentIndex = "AR"; p.NumcreationFlag = 1; });
            Database.Add<IUserDep>(db, p => { p.IsnLclassif = 1447; p.FuncNum = 13; p.Due = "0.D1447."; p.Deep = 0; p.Allowed = 1; });
            // The session S1447 holds number 5 of the department's numbering for 2025 only.
            Database.Add<IDosNumcreation>(db, p => { p.BaseId = "144701"; p.YearNumber = 2025; p.CurrentNumber = 5; p.UserId = "S1447"; });
        });

        // The host's operation carries the session of the user.
        await using var scope = database.BehindTheGate.CreateAsyncScope();
        var created = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("1447");
        var context = new MutationContext(new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Sid, "S1447")], "test")), created.UserData, created.Db, default);
        Database.Add<IDossier>((IDataContext)context.Db, p => { p.IsnDossier = -10001; p.DueOwner = "0.D1447."; p.DossierDate = new DateTime(2026, 3, 5); p.OrderNum = 5; p.Title = "Contracts 1447"; });

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => scope.ServiceProvider.GetRequiredService<MutationPipeline>().ExecuteAsync(context));

        Assert.Equal("NUMCREATION_NOT_RESERVED", refused.GetCode());
    }

    [Fact]
    public async Task JoinedDossierLeavesItsDocumentsAndAccessToTheMainOneAndItsRemovedRowsAreProtocolled()
    {
        // Absolute rights by position: 14 work with dossiers.
        await database.AddUserAsync(1711, new string('0', 13) + "1");
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 171101; p.Due = "0.D1711."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Archive 1711"; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 171102; p.Due = "0.D1711.2."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Office 1711"; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 171103; p.Due = "0.D1711.3."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Registry 1711"; });
            // The right to work with dossiers holds for the archive and all under it.
            Database.Add<IUserDep>(db, p => { p.IsnLclassif = 1711; p.FuncNum = 14; p.Due = "0.D1711."; p.Deep = 1; p.Allowed = 1; });
            Database.Add<IDossier>(db, p => { p.IsnDossier = 171101; p.DueOwner = "0.D1711."; p.OrderNum = 1; p.FreeNum = "1711-1"; p.DossierDate = new DateTime(2024, 1, 1); p.Title = "Main"; });
            Database.Add<IDossier>(db, p => { p.IsnDossier = 171102; p.DueOwner = "0.D1711."; p.OrderNum = 2; p.FreeNum = "1711-2"; p.DossierDate = new DateTime(2024, 1, 1); p.Title = "Second"; });
            Database.Add<IDosAcl>(db, p => { p.IsnDosAcl = 171101; p.IsnDossier = 171101; p.DueDep = "0.D1711."; p.Rights = "ULA"; p.OwnerFlag = 1; p.FolderFlag = 0; });
            Database.Add<IDosAcl>(db, p => { p.IsnDosAcl = 171102; p.IsnDossier = 171101; p.DueDep = "0.D1711.2."; p.Rights = "L"; p.OwnerFlag = 0; p.FolderFlag = 0; });
            Database.Add<IDosAcl>(db, p => { p.IsnDosAcl = 171103; p.IsnDossier = 171102; p.DueDep = "0.D1711."; p.Rights = "ULA"; p.OwnerFlag = 1; p.FolderFlag = 0; });
            Database.Add<IDosAcl>(db, p => { p.IsnDosAcl = 171104; p.IsnDossier = 171102; p.DueDep = "0.D1711.2."; p.Rights = "U"; p.OwnerFlag = 0; p.FolderFlag = 0; });
            Database.Add<IDosAcl>(db, p => { p.IsnDosAcl = 171105; p.IsnDossier = 171102; p.DueDep = "0.D1711.3."; p.Rights = "A"; p.OwnerFlag = 0; p.FolderFlag = 0; });
            // The office files the second dossier in a folder of its cabinet.
            Database.Add<ICabinet>(db, p => { p.IsnCabinet = 171101; p.Due = "0.D1711.2."; p.CabinetName = "Office 1711"; });
            Database.Add<IFolder>(db, p => { p.IsnFolder = 171101; p.IsnCabinet = 171101; p.FolderKind = CabinetFolderKind.MyFolder; p.UserCount = 1; });
            Database.Add<IDosFolderItem>(db, p => { p.IsnFolderItem = 171101; p.IsnDosAcl = 171104; p.IsnFolder = 171101; p.GreenFlag = 0; });
            // The second dossier holds a card, its main one, and a card deleted logically.
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 171101; p.Due = "0.1711."; p.IsNode = 1; p.RcType = 1; p.ClassifName = "Letters 1711"; p.AccessMode = 0; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 171101; p.KindDoc = 1; p.DueDocgroup = "0.1711."; p.DocDate = new DateTime(2024, 1, 2); p.FreeNum = "1711/7"; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 171102; p.KindDoc = 1; p.DueDocgroup = "0.1711."; p.DocDate = new DateTime(2024, 1, 2); p.FreeNum = "1711/8"; });
            Database.Add<IDosDoc>(db, p => { p.IsnDosDoc = 171101; p.IsnDossier = 171102; p.IsnDoc = 171101; p.KindDoc = 1; p.MainFlag = 1; });
            Database.Add<IDosDoc>(db, p => { p.IsnDosDoc = 171102; p.IsnDossier = 171102; p.IsnDoc = 171102; p.KindDoc = 1; p.MainFlag = 0; });
            // A third dossier, joined with the second, holds the same card and gives the registry
            // another right.
            Database.Add<IDossier>(db, p => { p.IsnDossier = 171103; p.DueOwner = "0.D1711."; p.OrderNum = 3; p.FreeNum = "1711-3"; p.DossierDate = new DateTime(2024, 1, 1); p.Title = "Third"; });
            Database.Add<IDosAcl>(db, p => { p.IsnDosAcl = 171106; p.IsnDossier = 171103; p.DueDep = "0.D1711."; p.Rights = "ULA"; p.OwnerFlag = 1; p.FolderFlag = 0; });
            Database.Add<IDosAcl>(db, p => { p.IsnDosAcl = 171107; p.IsnDossier = 171103; p.DueDep = "0.D1711.3."; p.Rights = "L"; p.OwnerFlag = 0; p.FolderFlag = 0; });
            Database.Add<IDosDoc>(db, p => { p.IsnDosDoc = 171103; p.IsnDossier = 171103; p.IsnDoc = 171101; p.KindDoc = 1; p.MainFlag = 0; });
            // The registry files the third dossier in a folder of its cabinet.
            Database.Add<ICabinet>(db, p => { p.IsnCabinet = 171102; p.Due = "0.D1711.3."; p.CabinetName = "Registry 1711"; });
            Database.Add<IFolder>(db, p => { p.IsnFolder = 171102; p.IsnCabinet = 171102; p.FolderKind = CabinetFolderKind.MyFolder; p.UserCount = 1; });
            Database.Add<IDosFolderItem>(db, p => { p.IsnFolderItem = 171102; p.IsnDosAcl = 171107; p.IsnFolder = 171102; p.GreenFlag = 0; });
        });
        // The second card is deleted logically, as the card's deletion does it.
        await using (var scope = database.Provider.CreateAsyncScope())
            await scope.ServiceProvider.GetRequiredService<DataContextHelperService>().RcDeleteLogicAsync(171102, "Duplicate");
        // The host asks for the join on the main dossier, which itself stays unchanged.
        await using (var scope = database.BehindTheGate.CreateAsyncScope())
        {
            var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("1711");
            context.AddArgument(new CustomArgumentDossierJoin { isnDossier = 171101, isnDossiersForJoin = [171102, 171103] });
            ((IDataContext)context.Db).Dossiers.Single(p => p.IsnDossier == 171101);
            await scope.ServiceProvider.GetRequiredService<MutationPipeline>().ExecuteAsync(context);
        }

        var (dossiers, docs, acls, items, protocol) = await ReadAsync(async db => (
            await db.Dossiers.Where(p => p.IsnDossier >= 171101 && p.IsnDossier <= 171103).Select(p => p.IsnDossier).ToListAsync(),
            await db.DosDocs.Where(p => p.IsnDoc == 171101 || p.IsnDoc == 171102).OrderBy(p => p.IsnDoc).Select(p => new { p.IsnDossier, p.IsnDoc, p.MainFlag }).ToListAsync(),
            await db.DosAcls.Where(p => p.IsnDossier == 171101 || p.IsnDossier == 171102).OrderBy(p => p.DueDep).Select(p => new { p.IsnDossier, p.DueDep, p.Rights }).ToListAsync(),
            await db.DosFolderItems.Where(p => p.IsnFolder == 171101 || p.IsnFolder == 171102).OrderBy(p => p.IsnFolder).Select(p => new { p.DosAcl.IsnDossier, p.DosAcl.DueDep }).ToListAsync(),
            await db.Prots.Where(p => p.TableId == "DOS" && p.OperId == "U" && p.SuboperId == "D" && p.RefIsn == 171102).OrderBy(p => p.OperDescribe).Select(p => new { p.RefIsn, p.OperDescribe }).ToListAsync()));
        // The joined dossiers are gone; their cards are in the main dossier once, not as its main
        // card; the office's rights on the second are added to its rights on the main dossier, and
        // its folder files the main dossier now; the registry, which had no access to the main
        // dossier, gets one row with the rights of both, by which its folder files the main dossier; the removal of each of the second dossier's access rows and card links is
        // protocolled on that dossier, but for the link of the deleted card.
        Assert.Equal([171101L], dossiers);
        Assert.Equal([(171101L, 171101L, 0L), (171101L, 171102L, 0L)], docs.Select(p => (p.IsnDossier!.Value, p.IsnDoc!.Value, p.MainFlag!.Value)));
        Assert.Equal([(171101L, "0.D1711.", "ULA"), (171101L, "0.D1711.2.", "LU"), (171101L, "0.D1711.3.", "LA")], acls.Select(p => (p.IsnDossier!.Value, p.DueDep, p.Rights)));
        Assert.Equal([(171101L, "0.D1711.2."), (171101L, "0.D1711.3.")], items.Select(p => (p.IsnDossier!.Value, p.DueDep)));
        Assert.Equal([(171102L, "ACL"), (171102L, "ACL"), (171102L, "ACL"), (171102L, "STV")], protocol.Select(p => (p.RefIsn!.Value, p.OperDescribe)));
    }

    [Fact]
    public async Task DossiersSavedTogetherTakeTwoNumbersAndTheNumbersSetOrReservedAreCountedAndReleased()
    {
        // Absolute rights by position: 1 administrator, 13 add dossiers, 14 work with dossiers;
        // technical rights by position: 10 departments.
        await database.AddUserAsync(5410, "1" + new string('0', 11) + "11", "0000000001");
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 5400010; p.Due = "0.D5410."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Archive 5410"; p.NumcreationFlag = 1; });
            Database.Add<IUserDep>(db, p => { p.IsnLclassif = 5410; p.FuncNum = 13; p.Due = "0.D5410."; p.Deep = 0; p.Allowed = 1; });
            Database.Add<IUserDep>(db, p => { p.IsnLclassif = 5410; p.FuncNum = 14; p.Due = "0.D5410."; p.Deep = 0; p.Allowed = 1; });
            Database.Add<IUserTech>(db, p => { p.IsnLclassif = 5410; p.FuncNum = 10; p.Due = "0."; p.Allowed = 1; });
        });
        var date = new DateTime(2026, 3, 5);
        IDossier AddDossierOf(IDataContext db, long key, long orderNum = 0) => Database.Add<IDossier>(db, p => { p.IsnDossier = key; p.DueOwner = "0.D5410."; p.DossierDate = date; p.OrderNum = orderNum; p.Title = "Contracts 5410"; });
        Task<List<long>> NumbersAsync() => ReadAsync(db => db.Dossiers.Where(p => p.DueOwner == "0.D5410.").Select(p => p.OrderNum!.Value).OrderBy(p => p).ToListAsync());

        await Database.MutateAsync(database.BehindTheGate, 5410, db => { AddDossierOf(db, -10001); AddDossierOf(db, -10002); });
        Assert.Equal([1L, 2L], await NumbersAsync());

        // The administrator sets number 7 of the department's numbering by its node number.
        await Database.MutateAsync(database.BehindTheGate, 5410, db => Database.Add<IDosNumcreation>(db, p => { p.BaseId = "5400010"; p.YearNumber = 2026; p.CurrentNumber = 7; }));
        await Database.MutateAsync(database.BehindTheGate, 5410, db => AddDossierOf(db, -10001));
        Assert.Equal([1L, 2L, 8L], await NumbersAsync());

        // The session S5410 reserved number 9 and saves a dossier with it: the reservation is used up.
        await database.SeedAsync(db => Database.Add<IDosNumcreation>(db, p => { p.BaseId = "5400010"; p.YearNumber = 2026; p.CurrentNumber = 9; p.UserId = "S5410"; }));
        await using (var scope = database.BehindTheGate.CreateAsyncScope())
        {
            var created = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("5410");
            var context = new MutationContext(new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Sid, "S5410")], "test")), created.UserData, created.Db, default);
            AddDossierOf((IDataContext)context.Db, -10001, 9);
            await scope.ServiceProvider.GetRequiredService<MutationPipeline>().ExecuteAsync(context);
        }
        Assert.Equal([1L, 2L, 8L, 9L], await NumbersAsync());
        Assert.Equal([7L], await ReadAsync(db => db.DosNumcreations.Where(p => p.BaseId == "5400010").Select(p => p.CurrentNumber!.Value).ToListAsync()));
        // The user reads the dossiers of the department, which its access rows give it.
        Assert.Equal(4, (await database.QueryAsync<IDossier>("5410", db => db.Dossiers.Where(p => p.DueOwner == "0.D5410."))).Count);
    }

    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
