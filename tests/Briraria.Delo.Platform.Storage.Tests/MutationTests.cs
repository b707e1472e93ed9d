/*
 * Tests of the mutation pipeline. Each test adds a user with AddUserAsync, whose third argument is
 * a string of technical rights by position, and seeds the rows it needs. It then makes its change
 * through Database.MutateAsync, either on database.Provider, where the licence gate refuses it, or
 * on database.BehindTheGate, where the logic runs. It reads the outcome through ReadAsync in a
 * fresh scope. A new row carries a negative temporary key, and the optional callback reads the
 * real key from the SequenceMap. Because the database is shared by the collection, each test keeps
 * to its own user numbers and key ranges.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Licensing.Models;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Changes through the mutation pipeline: refused at the licence gate, and behind it the classifier
/// logic with its aspects, keys and protocol.
/// </summary>
[Collection(nameof(Database))]
public class MutationTests(Database database)
{
    /// <summary>
    /// Passed as the second argument of AddUserAsync. The organization test shows that it alone
    /// does not grant a right: user 97 holds it with no rights string and is refused.
    /// </summary>
    private const string Admin = "1";

    // Technical rights by position: 5 regions, 60 dossier statuses.
    private static readonly string ClassifierRights = "00001" + new string('0', 54) + "1";

    [Fact]
    public async Task LicenceGateRefusesAChange()
    {
        await database.AddUserAsync(91, Admin, ClassifierRights);

        // This runs on database.Provider, not BehindTheGate, so the change is refused with a
        // LicenseException even though the user holds the dossier status right.
        await Assert.ThrowsAsync<LicenseException>(() => Database.MutateAsync(database.Provider, 91,
            db => Database.Add<IDosStatusCl>(db, p => { p.IsnLclassif = -10001; p.ClassifName = "Refused"; p.ClearCabinet = 0; })));

        // The read opens its own scope, so it sees only what reached the database, not the entity
        // still tracked by the refused mutation.
        Assert.False(await ReadAsync(db => db.DosStatusCls.AnyAsync(p => p.ClassifName == "Refused")));
    }

    [Fact]
    public async Task DossierStatusThatNoLongerClearsCabinetsFilesItsDossiersWhereTheirAccessRowsFileThem()
    {
        await database.AddUserAsync(6420, Admin, ClassifierRights);
        await database.SeedAsync(db =>
        {
            // The status starts with ClearCabinet 1; the test turns it to 0 and checks what gets
            // filed.
            Database.Add<IDosStatusCl>(db, p => { p.IsnLclassif = 6420001; p.ClassifName = "Closed 6420"; p.ClearCabinet = 1; p.Deleted = 0; p.Protected = 0; });
            Database.Add<IDossier>(db, p => { p.IsnDossier = 6420001; p.DueOwner = "0.6420.1."; p.OrderNum = 1; p.FreeNum = "6420-1"; p.DossierDate = new DateTime(2024, 1, 1); p.Title = "Closed 6420"; });
            Database.Add<IDosJournal>(db, p => { p.IsnDosJournal = 6420001; p.IsnDossier = 6420001; p.IsnDosStatus = 6420001; });
            // Two departments with a folder of their cabinets in use; the first files the dossier
            // (FolderFlag 1), the second only reads it.
            foreach (var n in new[] { 1L, 2L })
            {
                Database.Add<ICabinet>(db, p => { p.IsnCabinet = 6420000 + n; p.Due = $"0.6420.{n}."; p.CabinetName = $"Cabinet 6420 {n}"; });
                Database.Add<IFolder>(db, p => { p.IsnFolder = 6420000 + n; p.IsnCabinet = 6420000 + n; p.FolderKind = CabinetFolderKind.MyFolder; p.UserCount = 1; });
                Database.Add<IDepartment>(db, p => { p.IsnNode = 6420000 + n; p.Due = $"0.6420.{n}."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = $"Department 6420 {n}"; p.IsnCabinet = 6420000 + n; });
                // For n = 1 this gives OwnerFlag = FolderFlag = 1, the department that files the
                // dossier. For n = 2 both are 0, the department that only reads it.
                Database.Add<IDosAcl>(db, p => { p.IsnDosAcl = 6420000 + n; p.IsnDossier = 6420001; p.DueDep = $"0.6420.{n}."; p.Rights = "L"; p.OwnerFlag = 2 - n; p.FolderFlag = 2 - n; });
            }
        });

        // Only the flag changes here. Any folder items read afterwards come from the logic that
        // runs behind the gate.
        await Database.MutateAsync(database.BehindTheGate, 6420, db => db.DosStatusCls.Single(p => p.IsnLclassif == 6420001).ClearCabinet = 0);

        // The bounds keep the read to this test's folders 6420001 to 6420009. Exactly one item is
        // expected, and it belongs to access row 6420001, the one with FolderFlag 1.
        Assert.Equal([6420001L], await ReadAsync(db => db.DosFolderItems.Where(p => p.IsnFolder > 6420000 && p.IsnFolder < 6420010).Select(p => p.IsnDosAcl!.Value).ToListAsync()));
    }

    [Fact]
    public async Task ClassifierIsAddedChangedAndDeletedWithItsProtocol()
    {
        await database.AddUserAsync(92, Admin, ClassifierRights);
        // Stays 0 until the callback runs, so the key > 0 assertion shows the callback was
        // reached.
        long key = 0;

        // The callback picks the single map entry whose Cik is the temporary key -10001 and
        // resolves it with the map's single key to the number actually saved.
        await Database.MutateAsync(database.BehindTheGate, 92,
            db => Database.Add<IDosStatusCl>(db, p => { p.IsnLclassif = -10001; p.ClassifName = "Open"; p.ClearCabinet = 0; }),
            dch => key = dch.SequenceMap.Single(p => p.Value.Cik == -10001).Value.GetKey(dch.SequenceMap.Keys.Single())!.Value);
        var added = await ReadAsync(db => db.DosStatusCls.AsNoTracking().SingleAsync(p => p.IsnLclassif == key));
        Assert.True(key > 0);
        // Deleted and Protected were not set on the added row, yet they read back as 0.
        Assert.Equal(("Open", 0L, 0L), (added.ClassifName, added.Deleted, added.Protected));

        await Database.MutateAsync(database.BehindTheGate, 92,
            db => db.DosStatusCls.Single(p => p.IsnLclassif == key).ClassifName = "Opened");
        Assert.Equal("Opened", await ReadAsync(db => db.DosStatusCls.Where(p => p.IsnLclassif == key).Select(p => p.ClassifName).SingleAsync()));

        await Database.MutateAsync(database.BehindTheGate, 92,
            db => db.SetDeletedState(db.DosStatusCls.Single(p => p.IsnLclassif == key)));
        // After SetDeletedState, the row can no longer be found by its key through DosStatusCls.
        Assert.False(await ReadAsync(db => db.DosStatusCls.AnyAsync(p => p.IsnLclassif == key)));

        var protocol = await ReadAsync(db => db.Prots.Where(p => p.TableId == "DSC" && p.RefIsn == key)
            .Select(p => new { p.OperId, p.UserIsn }).ToListAsync());
        // Order() sorts the codes, so the order they were written in does not matter. The three
        // changes leave exactly one "I" row and one "U" row under table id "DSC".
        Assert.Equal(["I", "U"], protocol.Select(p => p.OperId).Order());
        Assert.All(protocol, p => Assert.Equal(92, p.UserIsn));
    }

    [Fact]
    public async Task ParentIsSavedBeforeItsChildAndBothGetKeys()
    {
        await database.AddUserAsync(93, Admin, ClassifierRights);
        // The root region with key 0 is seeded only if it is missing, since the database outlives
        // a single test.
        if (!await ReadAsync(db => db.RegionCls.AnyAsync(p => p.IsnNode == 0)))
            await database.SeedAsync(db => Database.Add<IRegionCl>(db, p => { p.IsnNode = 0; p.Due = "0."; p.Layer = 0; p.IsNode = 0; p.ClassifName = "Regions"; }));
        Dictionary<long, long> keys = null;

        await Database.MutateAsync(database.BehindTheGate, 93, db =>
            {
                // The child comes first in the context; the order map puts its parent before it.
                var child = Database.Add<IRegionCl>(db, p => { p.IsnNode = -10002; p.IsNode = 1; p.ClassifName = "Town"; });
                // The child is added first and only gets its parent through the navigation. The
                // parent's IsnHighNode 0 puts it under the root.
                child.ParentNode = Database.Add<IRegionCl>(db, p => { p.IsnNode = -10001; p.IsnHighNode = 0; p.IsNode = 0; p.ClassifName = "Province"; });
            },
            dch => keys = dch.SequenceMap.ToDictionary(p => p.Value.Cik!.Value, p => p.Value.GetKey(p.Key)!.Value));

        var regions = await ReadAsync(db => db.RegionCls.AsNoTracking().Where(p => keys.Values.Contains(p.IsnNode!.Value)).ToListAsync());
        var parent = regions.Single(p => p.IsnNode == keys[-10001]);
        var child = regions.Single(p => p.IsnNode == keys[-10002]);
        // The child's IsnHighNode holds the parent's real key, not -10001, so the parent's key was
        // known when the child was saved.
        Assert.Equal(parent.IsnNode, child.IsnHighNode);
        Assert.StartsWith(parent.Due, child.Due);
        // The parent took its number from the sequence first, so the child's number is the larger
        // one.
        Assert.True(keys[-10002] > keys[-10001]);
    }

    [Fact]
    public async Task DepartmentIsAddedUnderItsParentWithACodeOfItsOwn()
    {
        // Technical rights by position: 10 departments.
        await database.AddUserAsync(96, Admin, "0000000001");
        // The right holds for the departments below the root.
        await database.SeedAsync(db => Database.Add<IUserTech>(db, p => { p.IsnLclassif = 96; p.FuncNum = 10; p.Due = "0."; p.Allowed = 1; }));
        // Seeds the root department with Due "0." only if the database has none.
        if (!await ReadAsync(db => db.Departments.AnyAsync(p => p.Due == "0.")))
            await database.SeedAsync(db => Database.Add<IDepartment>(db, p => { p.IsnNode = 0; p.Due = "0."; p.Layer = 0; p.IsNode = 0; p.Deleted = 0; p.ClassifName = "Organization"; }));
        long key = 0;

        // Due "-10001" is a temporary value; the assertions show the saved Due starts with "0."
        // and has a code added to it.
        await Database.MutateAsync(database.BehindTheGate, 96,
            db => Database.Add<IDepartment>(db, p => { p.IsnNode = -10001; p.Due = "-10001"; p.IsnHighNode = 0; p.IsNode = 1; p.ClassifName = "Office"; p.Surname = "Clerk"; p.Duty = "Registrar"; }),
            dch => key = dch.SequenceMap.Single().Value.GetKey(dch.SequenceMap.Keys.Single())!.Value);

        var office = await ReadAsync(db => db.Departments.AsNoTracking().SingleAsync(p => p.IsnNode == key));
        // An official's name is made of the surname and the duty; who added the row is recorded.
        Assert.Equal(("Clerk - Registrar", 1L, 0L, 96L), (office.ClassifName, office.Layer, office.Deleted, office.InsWho));
        // The length check rules out a Due of just "0.", which is the root's own Due.
        Assert.True(office.Due.Length > 2 && office.Due.StartsWith("0."));
    }

    [Fact]
    public async Task OrganizationNeedsTheRightToAddIt()
    {
        // Technical rights by position: 3 organizations.
        await database.AddUserAsync(97, Admin);
        // "001" sets only position 3, the organization right, which user 97 lacks.
        await database.AddUserAsync(98, Admin, "001");
        if (!await ReadAsync(db => db.OrganizCls.AnyAsync(p => p.IsnNode == 0)))
            await database.SeedAsync(db => Database.Add<IOrganizCl>(db, p => { p.IsnNode = 0; p.Due = "0."; p.Layer = 0; p.IsNode = 0; p.Deleted = 0; p.ClassifName = "Organizations"; }));
        // Both users add the same row, so the only difference between the two attempts is the
        // rights string.
        void AddSupplier(IDataContext db) => Database.Add<IOrganizCl>(db, p => { p.IsnNode = -10001; p.Due = "-10001"; p.IsnHighNode = 0; p.IsNode = 1; p.ClassifName = "Supplier"; });

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 97, AddSupplier));
        await Database.MutateAsync(database.BehindTheGate, 98, AddSupplier);

        Assert.Equal("ORGANIZ_CL_NO_ADD_RIGHT", refused.GetCode());
        // The count of one row with InsWho 98 shows that user 97's refused add saved nothing.
        Assert.Equal(1, await ReadAsync(db => db.OrganizCls.CountAsync(p => p.ClassifName == "Supplier" && p.InsWho == 98)));
    }

    [Fact]
    public async Task ValidationRefusesAnEmptyRequiredField()
    {
        await database.AddUserAsync(94, Admin, ClassifierRights);

        // ClassifName is left unset. The refusal is an InvalidOperationException whose message
        // names that column.
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => Database.MutateAsync(database.BehindTheGate, 94,
            db => Database.Add<IDosStatusCl>(db, p => { p.IsnLclassif = -10001; p.ClearCabinet = 0; })));

        Assert.Contains("ClassifName", refused.Message);
        Assert.False(await ReadAsync(db => db.DosStatusCls.AnyAsync(p => p.ClassifName == null)));
    }

    [Fact]
    public async Task DatabaseErrorInsideThePipelineReachesTheCallerTranslated()
    {
        await database.AddUserAsync(95, Admin, ClassifierRights);
        // ReadAsync is used here only to run the SQL. "Create or replace" lets the trigger be
        // installed again on later runs against the same database. It refuses only rows named
        // 'Closed'.
        await ReadAsync(db => db.Database.ExecuteSqlRawAsync("""
            create or replace function refuse_closed() returns trigger language plpgsql as $$
            begin
                if new.classif_name = 'Closed' then raise exception 'Closed is reserved'; end if;
                return new;
            end $$;
            create or replace trigger refuse_closed before insert on dos_status_cl for each row execute function refuse_closed();
            """));

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 95,
            db => Database.Add<IDosStatusCl>(db, p => { p.IsnLclassif = -10001; p.ClassifName = "Closed"; p.ClearCabinet = 0; })));

        // The PostgreSQL exception text reaches the caller as the message, with the code
        // "DBLogic".
        Assert.Equal(("Closed is reserved", "DBLogic"), (refused.Message, refused.GetCode()));
    }

    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        // A new scope, and so a new context, for each read, disposed once the read completes.
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }

    [Fact]
    public void EveryColumnThatTheValidationNamesIsAColumnOfItsEntity()
    {
        // Maps each entity type to its validation info: required and unique columns and the flag
        // columns it checks.
        var validation = database.Provider.GetRequiredService<Services.Logic.AspectLogic.IValidationLogicTypes>().SupportedTypes;
        var model = database.Provider.CreateScope().ServiceProvider.GetRequiredService<DataContext>().Model;

        var missing = validation.SelectMany(rule =>
        {
            var info = rule.Value;
            // Null lists are skipped. The three checks add the names Deleted, Protected and IsNode
            // only when they are on, and OfType<string> drops the nulls.
            var named = new[] { info.ColumnsRequired, info.ColumnsCheckUniq, info.ColumnsCheckUniqCaseInsensitive, info.AdditionalFlagsForCheck }
                .Where(p => p != null).SelectMany(p => p)
                .Concat(new[] { info.CheckDeleted ? "Deleted" : null, info.CheckProtected ? "Protected" : null, info.CheckIsNode ? "IsNode" : null }.OfType<string>());
            // The entity is found by its interface name without its first letter, e.g.
            // "IDosStatusCl"[1..] gives "DosStatusCl". Single throws unless exactly one entity
            // type has that name.
            var entity = model.GetEntityTypes().Single(p => p.ClrType.Name == rule.Key.Name[1..]);
            // Each column the model lacks is reported as "IDosStatusCl.Column", so a failure shows
            // every bad name at once.
            return named.Where(column => entity.FindProperty(column) == null).Select(column => $"{rule.Key.Name}.{column}");
        }).ToList();

        Assert.Empty(missing);
    }

    [Fact]
    public async Task RowsOfTablesKeyedByTheirOwnColumnsAreSavedThroughTheirLogics()
    {
        // An administrator with every technical right.
        await database.AddUserAsync(5020, Admin, new string('1', 70));
        // Seeds the citizen, search group and user list that later rows in saves point to.
        await database.SeedAsync(db =>
        {
            Database.Add<ICitizen>(db, p => { p.IsnCitizen = 5000201; p.CitizenSurname = "Petrov"; });
            Database.Add<ISrchGroup>(db, p => { p.IsnGroup = 5000202; });
            Database.Add<IUserLists>(db, p => { p.IsnList = 5000203; p.IsnLclassif = 5020; p.Name = "Mine"; });
        });
        // Most rows set nothing, so their keys must come from their logic or the database.
        // ISupportInfo is added twice to show that two rows get two numbers.
        Action<IDataContext>[] saves =
        [
            db => Database.Add<ISupportInfo>(db, p => { }),
            db => Database.Add<ISupportInfo>(db, p => { }),
            db => Database.Add<IAppHost>(db, p => { }),
            db => Database.Add<ISevAssociation>(db, p => { p.ObjectId = "ISN#5000201"; p.ObjectName = "CITIZEN"; }),
            db => Database.Add<ISevReport>(db, p => { p.KindDoc = 1; p.IsnDoc = 5000204; }),
            db => Database.Add<IPackItems>(db, p => { p.OrderNum = 1; }),
            db => Database.Add<IBrirariaJob>(db, p => { }),
            db => Database.Add<IDepReestrType>(db, p => { }),
            db => Database.Add<IRdsExport>(db, p => { }),
            db => Database.Add<ISevParticipantRule>(db, p => { }),
            db => Database.Add<ISevSyncReport>(db, p => { }),
            db => Database.Add<ISrchGroupItem>(db, p => { p.IsnGroup = 5000202; p.IsnRequest = 5000205; p.Weight = 1; }),
            db => Database.Add<INtfyMsgText>(db, p => { }),
            db => Database.Add<ICbPrintInfo>(db, p => { p.IsnOwner = 5000201; p.OwnerKind = 109; }),
            db => Database.Add<IListItems>(db, p => { p.IsnList = 5000203; p.RefIsn = 5000206; p.Weight = 1; }),
            db => Database.Add<IUserCertificate>(db, p => p.IsnUser = 5020),
            db => Database.Add<IUserEditOrgType>(db, p => p.IsnUser = 5020),
            db => Database.Add<IUserHistory>(db, p => p.IsnLclassif = 5020),
        ];
        // Each row goes through its own mutation, so a failure points at one entry.
        foreach (var save in saves)
            await Database.MutateAsync(database.BehindTheGate, 5020, save);

        // Rows that nothing else numbers take their numbers from the database; the dispatcher's
        // protocol is refused by its logic.
        Assert.Equal(2, await ReadAsync(db => db.AsQueryable<ISupportInfo>().Select(p => p.IsnSupportInfo).Where(p => p > 0).Distinct().CountAsync()));
        // A dispatcher protocol row is refused even for a user holding every technical right.
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => Database.MutateAsync(database.BehindTheGate, 5020, db => Database.Add<IMedoDispatcherProt>(db, p => { })));
        // The message is compared with the localized SystemErrors text, not with a code.
        Assert.Equal(Model.Localization.SystemErrors.MedoDispatcherProtVerifyRightsError, refused.Message);
    }
}
