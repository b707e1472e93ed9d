/*
 * Saves three kinds of classifier rows through the gated mutation pipeline, as users whose
 * technical rights come from a rights string and from user tech rows bound to a due. The cases are
 * a docgroup added under a parent and then renamed, an official's cabinet cleared, and one
 * organization joined into another with its address moved over.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Docgroups, officials' cabinets and joined organizations saved through the mutation pipeline,
/// behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class ClassifierSaveTests(Database database)
{
    private const string Admin = "1";

    [Fact]
    public async Task DocgroupIsSavedWithTheDocgroupsRightOnly()
    {
        // Technical rights by position: 9 docgroups; the right holds below the root.
        await database.AddUserAsync(5601, Admin, "000000001");
        await database.AddUserAsync(5602, Admin);
        await database.SeedAsync(db =>
        {
            // Function 9 matches the one set position of the 9-character rights string.
            Database.Add<IUserTech>(db, p => { p.IsnLclassif = 5601; p.FuncNum = 9; p.Due = "0."; p.Allowed = 1; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 5600000; p.Due = "0.5600."; p.Layer = 1; p.IsNode = 0; p.Deleted = 0; p.ClassifName = "Docgroups 5600"; });
        });
        // The new docgroup has only key -10001, due "-10001" and its parent; the checks below show
        // the save gives it a due under the parent's "0.5600.".
        void AddLetters(IDataContext db) => Database.Add<IDocgroupCl>(db, p => { p.IsnNode = -10001; p.Due = "-10001"; p.IsnHighNode = 5600000; p.IsNode = 1; p.RcType = 1; p.ClassifName = "Letters 5600"; });

        // User 5602 is also an administrator but has no rights string, so CLASSIF_NO_RIGHT comes
        // from the missing docgroups right.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 5602, AddLetters));
        await Database.MutateAsync(database.BehindTheGate, 5601, AddLetters);
        await Database.MutateAsync(database.BehindTheGate, 5601, db => db.DocgroupCls.Single(p => p.ClassifName == "Letters 5600").ClassifName = "Mail 5600");

        Assert.Equal("CLASSIF_NO_RIGHT", refused.GetCode());
        // SingleAsync on the parent's children fails if the refused attempt had stored a row too.
        var docgroup = await ReadAsync(db => db.DocgroupCls.AsNoTracking().SingleAsync(p => p.IsnHighNode == 5600000));
        Assert.Equal("Mail 5600", docgroup.ClassifName);
        Assert.StartsWith("0.5600.", docgroup.Due);
    }

    [Fact]
    public async Task OfficialsCabinetIsCleared()
    {
        // Technical rights by position: 10 departments, 18 cabinets.
        await database.AddUserAsync(5603, Admin, "000000000100000001");
        await database.SeedAsync(db =>
        {
            // Functions 10 and 18 match the set positions of the 18-character rights string, and
            // both are granted at the root due "0.".
            Database.Add<IUserTech>(db, p => { p.IsnLclassif = 5603; p.FuncNum = 10; p.Due = "0."; p.Allowed = 1; });
            Database.Add<IUserTech>(db, p => { p.IsnLclassif = 5603; p.FuncNum = 18; p.Due = "0."; p.Allowed = 1; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 5600010; p.Due = "0.5600."; p.Layer = 1; p.IsNode = 0; p.Deleted = 0; p.CardFlag = 1; p.DepartmentDue = "0.5600."; p.ClassifName = "Office 5600"; });
            Database.Add<ICabinet>(db, p => { p.IsnCabinet = 5600012; p.Due = "0.5600."; p.CabinetName = "Cabinet 5600"; });
            // The clerk sits under office 5600010 and starts in cabinet 5600012, which the
            // mutation clears.
            Database.Add<IDepartment>(db, p => { p.IsnNode = 5600011; p.Due = "0.5600.1."; p.IsnHighNode = 5600010; p.Layer = 2; p.IsNode = 1; p.Deleted = 0; p.DepartmentDue = "0.5600."; p.IsnCabinet = 5600012; p.CardFlag = 0; p.PostH = 0; p.Surname = "Clerk 5600"; p.Duty = "Registrar"; p.ClassifName = "Clerk 5600 - Registrar"; });
        });

        await Database.MutateAsync(database.BehindTheGate, 5603, db => db.Departments.Single(p => p.IsnNode == 5600011).IsnCabinet = null);

        // SingleAsync throws if the clerk is gone, so a null here can only mean the cleared
        // column.
        Assert.Null(await ReadAsync(db => db.Departments.Where(p => p.IsnNode == 5600011).Select(p => p.IsnCabinet).SingleAsync()));
    }

    [Fact]
    public async Task JoinedOrganizationCanBeChangedAfterwards()
    {
        // Technical rights by position: 3 organizations.
        await database.AddUserAsync(5604, Admin, "001");
        // The root organization with key 0 is seeded only when it is missing, because the shared
        // database may already hold it from another test.
        if (!await ReadAsync(db => db.OrganizCls.AnyAsync(p => p.IsnNode == 0)))
            await database.SeedAsync(db => Database.Add<IOrganizCl>(db, p => { p.IsnNode = 0; p.Due = "0."; p.Layer = 0; p.IsNode = 0; p.Deleted = 0; p.ClassifName = "Organizations"; }));
        await database.SeedAsync(db =>
        {
            foreach (var isn in new long[] { 5600020, 5600021 })
            {
                Database.Add<IOrganizCl>(db, p => { p.IsnNode = isn; p.Due = $"0.{isn}."; p.IsnHighNode = 0; p.Layer = 1; p.IsNode = 1; p.Deleted = 0; p.ClassifName = $"Supplier {isn}"; p.Address = $"Street {isn}"; });
                // Each supplier gets one address at Ordernum 1 with key isn + 10, which gives
                // 5600030 and 5600031.
                Database.Add<IAddress>(db, p => { p.IsnAddress = isn + 10; p.IsnOwner = isn; p.KindOwner = 106; p.Ordernum = 1; p.Addres = $"Street {isn}"; p.Deleted = 0; });
            }
        });

        // The join argument asks for 5600021 to be joined into 5600020, and the TermExec change
        // gives the mutation a row to save alongside it.
        await Database.MutateAsync(database.BehindTheGate, 5604, db => db.OrganizCls.Single(p => p.IsnNode == 5600020).TermExec = 5,
            prepare: c => c.AddArgument(new CustomArgumentClassifJoin { isnLclassif = 5600020, isnLclassifsForJoin = [5600021] }));
        // A later rename of the kept organization checks that it can still be saved after the
        // join.
        await Database.MutateAsync(database.BehindTheGate, 5604, db => db.OrganizCls.Single(p => p.IsnNode == 5600020).ClassifName = "Supplier 5600");

        // Only one name comes back for both keys, so 5600021 no longer exists.
        Assert.Equal(["Supplier 5600"], await ReadAsync(db => db.OrganizCls.Where(p => p.IsnNode == 5600020 || p.IsnNode == 5600021).Select(p => p.ClassifName).ToListAsync()));
        // The joined supplier's address 5600031 now belongs to 5600020 and follows that supplier's
        // own address as Ordernum 2.
        Assert.Equal([(5600030L, 1L), (5600031L, 2L)], (await ReadAsync(db => db.AsQueryable<IAddress>().Where(p => p.IsnOwner == 5600020).OrderBy(p => p.Ordernum)
            .Select(p => new { p.IsnAddress, p.Ordernum }).ToListAsync())).Select(p => (p.IsnAddress!.Value, p.Ordernum!.Value)));
    }

    /// <summary>
    /// Every read opens a new scope and context, so it sees only what was saved.
    /// </summary>
    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
