/*
 * Saves reference-book rows through Database.MutateAsync with database.BehindTheGate as a given
 * user and checks what the save adds, rewrites or refuses. It covers ten folders for a new
 * cabinet, the system SAVEFORMAT parameter following the default format, a citizen's address
 * following its first email, the organization edit right that contact print settings need, and
 * rubric codes that must not repeat. Each test adds a user with a rights string read one character
 * per position, seeds rows, mutates and then reads back through ReadAsync in a scope of its own.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Reference books saved through the mutation pipeline behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class ReferenceBookTests(Database database)
{
    /// <summary>
    /// Passed to AddUserAsync for each user that saves in these tests; the refused user of the
    /// contacts test gets "0" instead.
    /// </summary>
    private const string Admin = "1";

    // Technical rights by position: 18 cabinets.
    private static readonly string CabinetRights = new string('0', 17) + "1";

    [Fact]
    public async Task NewCabinetGetsItsTenFolders()
    {
        await database.AddUserAsync(111, Admin, CabinetRights);
        // Besides the cabinet character in the rights string, an IUserTech row for function 18 at
        // due "0." grants the right from the root.
        await database.SeedAsync(db => Database.Add<IUserTech>(db, p => { p.IsnLclassif = 111; p.FuncNum = 18; p.Due = "0."; p.Allowed = 1; }));
        // Filled by the callback after the save with the key the sequence gave the cabinet.
        long key = 0;

        // IsnCabinet -10001 is provisional; the callback finds the SequenceMap entry whose Cik is
        // -10001 and takes its key for the ICabinet sequence, the one key in SequenceMap.Keys that
        // is an ICabinet.
        await Database.MutateAsync(database.BehindTheGate, 111,
            db => Database.Add<ICabinet>(db, p => { p.IsnCabinet = -10001; p.Due = "0.111."; p.CabinetName = "Archive"; }),
            dch => key = dch.SequenceMap.Single(p => p.Value.Cik == -10001).Value.GetKey(dch.SequenceMap.Keys.Single(p => p is ICabinet))!.Value);

        // Folders are looked up by the real key, so their IsnCabinet must have been rewritten from
        // -10001 too.
        var folders = await ReadAsync(db => db.Folders.AsNoTracking().Where(p => p.IsnCabinet == key).ToListAsync());
        Assert.True(key > 0);
        // Kinds 1 to 10 must each appear once; Order() is needed because the folders come back in
        // no fixed order.
        Assert.Equal(Enumerable.Range(1, 10), folders.Select(p => (int)p.FolderKind!.Value).Order());
        Assert.All(folders, p => Assert.Equal(0L, p.UserCount));
        Assert.All(folders, p => Assert.True(p.IsnFolder > 0));
    }

    [Fact]
    public async Task DefaultFormatBecomesTheSystemSaveFormat()
    {
        // Technical rights by position: 49 scan formats; stream scan rights by position: 2 administration.
        await database.AddUserAsync(112, Admin, new string('0', 48) + "1");
        await database.SeedAsync(db =>
        {
            // "01" sets the second stream scan character, the administration right named in the
            // comment above.
            db.UserCls.Single(p => p.IsnLclassif == 112).StreamScanRights = "01";
            // Both system parameters belong to owner -99: scan functions switched on and
            // SAVEFORMAT starting at "0".
            Database.Add<IUserParms>(db, p => { p.IsnUserOwner = -99; p.ParmName = "STREAMSCAN_FUNCTIONS"; p.ParmValue = "YES"; });
            Database.Add<IUserParms>(db, p => { p.IsnUserOwner = -99; p.ParmName = "SAVEFORMAT"; p.ParmValue = "0"; });
            Database.Add<IFormatCl>(db, p => { p.IsnLclassif = 11201; p.Note = "PDF"; p.FormatGname = "pdf"; p.FormatTname = "no"; p.Color = 0; p.Compr = 0; p.Prioritet = 0; p.Deleted = 0; });
        });
        // The seed writes directly, so the IUserParms entry of owner -99 is invalidated before the
        // pipeline reads it.
        database.Invalidate(nameof(IUserParms), -99L);

        // Raising Prioritet to 1 makes 11201 the default format, and the save is expected to write
        // "11201" into SAVEFORMAT.
        await Database.MutateAsync(database.BehindTheGate, 112, db => db.FormatCls.Single(p => p.IsnLclassif == 11201).Prioritet = 1);

        Assert.Equal("11201", await ReadAsync(db => db.UserParms.Where(p => p.IsnUserOwner == -99 && p.ParmName == "SAVEFORMAT").Select(p => p.ParmValue).SingleAsync()));

        // A new format added as the default takes its place.
        await Database.MutateAsync(database.BehindTheGate, 112, db =>
        {
            db.FormatCls.Single(p => p.IsnLclassif == 11201).Prioritet = 0;
            // The new format has the provisional key -10001, yet SAVEFORMAT is expected to hold
            // its real key as text, as read back below.
            Database.Add<IFormatCl>(db, p => { p.IsnLclassif = -10001; p.Note = "PNG 112"; p.FormatGname = "png"; p.FormatTname = "no"; p.Color = 1; p.Compr = 0; p.Prioritet = 1; p.Deleted = 0; });
        });
        var added = await ReadAsync(db => db.FormatCls.Where(p => p.Note == "PNG 112").Select(p => p.IsnLclassif).SingleAsync());
        Assert.Equal(added.ToString(), await ReadAsync(db => db.UserParms.Where(p => p.IsnUserOwner == -99 && p.ParmName == "SAVEFORMAT").Select(p => p.ParmValue).SingleAsync()));
    }

    [Fact]
    public async Task CitizensFirstEmailIsItsAddressAndAnEmptiedOneIsNotSaved()
    {
        // Technical rights by position: 16 citizens.
        await database.AddUserAsync(6400, Admin, new string('0', 15) + "1");
        await database.SeedAsync(db =>
        {
            Database.Add<ICitizen>(db, p => { p.IsnCitizen = 6400001; p.CitizenSurname = "Citizen 6400"; p.EMail = "a@example.org"; p.Deleted = 0; });
            // The citizen and its first email (Ordernum 1) start with the same address.
            Database.Add<ICitizenEmail>(db, p => { p.IsnCitizenEmail = 6400002; p.IsnCitizen = 6400001; p.Ordernum = 1; p.Email = "a@example.org"; });
        });
        // Each change is saved as user 6400 in a mutation of its own.
        Task ChangeAsync(string email) => Database.MutateAsync(database.BehindTheGate, 6400,
            db => db.CitizenEmails.Single(p => p.IsnCitizenEmail == 6400002).Email = email);
        Task<(string, string)> AddressesAsync() => ReadAsync(async db => (
            (await db.AsQueryable<ICitizen>().SingleAsync(p => p.IsnCitizen == 6400001)).EMail,
            (await db.CitizenEmails.SingleAsync(p => p.IsnCitizenEmail == 6400002)).Email));

        await ChangeAsync("b@example.org");
        // Changing the first email row also rewrites the citizen's EMail.
        Assert.Equal(("b@example.org", "b@example.org"), await AddressesAsync());

        // A row with neither address nor note is dropped from the save; the citizen keeps its address.
        await ChangeAsync(" ");
        Assert.Equal(("b@example.org", "b@example.org"), await AddressesAsync());
    }

    [Fact]
    public async Task ContactsPrintSettingsNeedTheRightToEditItsOrganization()
    {
        // Technical rights by position: 3 organizations.
        await database.AddUserAsync(6401, "0");
        // Only 6402 holds the third technical character, the organizations right; 6401 has "0"
        // alone.
        await database.AddUserAsync(6402, Admin, "001");
        await database.SeedAsync(db =>
        {
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 6401001; p.Due = "0.6401."; p.IsNode = 1; p.ClassifName = "Organization 6401"; p.Deleted = 0; });
            Database.Add<IContact>(db, p => { p.IsnContact = 6401002; p.IsnOrganiz = 6401001; });
        });
        // Print info with OwnerKind 630 is attached to contact 6401002, whose organization is
        // 6401001.
        void PrintInfo(IDataContext db) => Database.Add<ICbPrintInfo>(db, p => { p.IsnOwner = 6401002; p.OwnerKind = 630; });

        // User 6401 is refused with ORGANIZ_CL_NO_EDIT_RIGHT, and 6402 then saves the same row.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 6401, PrintInfo));
        await Database.MutateAsync(database.BehindTheGate, 6402, PrintInfo);

        Assert.Equal("ORGANIZ_CL_NO_EDIT_RIGHT", refused.GetCode());
        Assert.True(await ReadAsync(db => db.AsQueryable<ICbPrintInfo>().AnyAsync(p => p.IsnOwner == 6401002 && p.OwnerKind == 630)));
    }

    [Fact]
    public async Task RubricIsAddedUnderItsParentWithACodeNoOtherHolds()
    {
        // Technical rights by position: 8 rubrics; the right holds below the root.
        await database.AddUserAsync(113, Admin, new string('0', 7) + "1");
        await database.SeedAsync(db =>
        {
            Database.Add<IUserTech>(db, p => { p.IsnLclassif = 113; p.FuncNum = 8; p.Due = "0."; p.Allowed = 1; });
            // The root rubric is added only when no row with due "0." exists, since the database
            // is shared between tests.
            if (!db.RubricCls.Any(p => p.Due == "0."))
                Database.Add<IRubricCl>(db, p => { p.IsnNode = 0; p.Due = "0."; p.Layer = 0; p.IsNode = 0; p.Deleted = 0; p.ClassifName = "Rubrics"; });
        });
        // IsnNode and Due hold the provisional -10001, and IsnHighNode 0 names the root; the save
        // is expected to give a due under "0." and Layer 1.
        void AddRubric(IDataContext db) => Database.Add<IRubricCl>(db, p => { p.IsnNode = -10001; p.Due = "-10001"; p.IsnHighNode = 0; p.IsNode = 1; p.ClassifName = "Housing 113"; p.RubricCode = "R-113"; });

        await Database.MutateAsync(database.BehindTheGate, 113, AddRubric);
        // A second rubric with the same code R-113 is refused with COLUMN_HAS_DOUBLE_VALUE,
        // leaving one row for SingleAsync below.
        var twice = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 113, AddRubric));

        var rubric = await ReadAsync(db => db.RubricCls.AsNoTracking().SingleAsync(p => p.RubricCode == "R-113"));
        Assert.Equal(("Housing 113", 1L), (rubric.ClassifName, rubric.Layer));
        Assert.StartsWith("0.", rubric.Due);
        Assert.Equal("COLUMN_HAS_DOUBLE_VALUE", twice.GetCode());
    }

    /// <summary>
    /// Reads through an IDataContext from a new async scope, which is disposed once the read
    /// completes.
    /// </summary>
    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
