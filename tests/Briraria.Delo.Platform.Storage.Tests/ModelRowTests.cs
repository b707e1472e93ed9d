/*
 * Tests how rows of many model tables are saved through MutateAsync, mostly behind the licence
 * gate. The helpers read results in a fresh scope and set or clear the TECH_ADMIN_TYPE parameter
 * of owner -99, dropping its cache entry in both service providers. The tests cover rows whose
 * keys come from the database, a licence row saved only with the right and only behind the gate,
 * an administrator giving a user a right with its department, and rows tied to their owners by
 * owner columns as they are inserted and deleted.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Licensing;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.AppCache;
using Briraria.Platform.Licensing.Models;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using LazyCache;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Rows, keys and columns of the model as the jobs save and read them, behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class ModelRowTests(Database database)
{
    /// <summary>
    /// Each read runs in a new scope, so it sees what was committed rather than entities tracked by
    /// a mutation's context.
    /// </summary>
    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }

    /// <summary>
    /// A null value only deletes the parameter, which leaves no TECH_ADMIN_TYPE row for owner -99.
    /// </summary>
    private async Task SetTechAdminTypeAsync(string value)
    {
        await database.SeedAsync(db =>
        {
            // ExecuteDelete runs as SQL at once, so any earlier value is gone before the new row
            // is added and at most one row remains.
            db.UserParms.Where(p => p.IsnUserOwner == -99 && p.ParmName == "TECH_ADMIN_TYPE").ExecuteDelete();
            if (value != null)
                Database.Add<IUserParms>(db, p => { p.IsnUserOwner = -99; p.ParmName = "TECH_ADMIN_TYPE"; p.ParmValue = value; });
        });
        // The entry is removed through each provider's own IAppCache. Only invalidators whose
        // TryGetCacheKey recognises IUserParms with key -99 yield a key to remove.
        foreach (var provider in new[] { database.Provider, database.BehindTheGate })
            foreach (var invalidator in provider.GetServices<ICachingServiceInvalidator<IDataContext>>())
                if (invalidator.TryGetCacheKey(nameof(IUserParms), -99L, out var key))
                    provider.GetRequiredService<IAppCache>().Remove(key);
    }

    [Fact]
    public async Task RowsThatNoSequenceNamesAreNumberedByTheDatabase()
    {
        // Rights by position: 1 admin, 20 notifications, 39 MIPA; technical 10 departments (tags of 104).
        await database.AddUserAsync(5101, "1" + new string('0', 18) + "1" + new string('0', 18) + "1", new string('0', 9) + "1");
        // The rights string is a 1, 18 zeros, a 1, 18 zeros and a 1: 39 characters with ones at 1,
        // 20 and 39. The technical string has its one at position 10.
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 5100001; p.Due = "0.5100."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 5100"; p.ClassifName = "Card 5100"; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 5100002; p.Due = "0.5100.1."; p.ClassifName = "Docgroup 5100"; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 5100003; p.KindDoc = 1; p.DueDocgroup = "0.5100.1."; });
            // This row links user 5101 to document 5100003, which the access card rows below point
            // to.
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 5101; p.IsnDoc = 5100003; });
        });
        // The first rows come with the entity factory's provisional keys, the second ones with the caller's.
        Action<IDataContext> Add(string n, long key) => db =>
        {
            // With key 0 no key is set, so each row keeps the provisional key from the entity
            // factory. With -10000 the five tables get -10001 to -10005, a different negative key
            // for each.
            Database.Add<IClassifTagCl>(db, p => { if (key != 0) p.IsnClassifTag = key - 1; p.ClassifId = 104; p.Name = $"Tag 5100 {n}"; });
            Database.Add<IPassStopList>(db, p => { if (key != 0) p.IsnPassStopList = key - 2; p.ClassifName = $"Stop 5100 {n}"; });
            Database.Add<INtfyIndSubscription>(db, p => { if (key != 0) p.IsnNtfyIndSubscription = key - 3; p.OperationCode = "5100"; p.Note = n; });
            Database.Add<IRefAccessCard>(db, p => { if (key != 0) p.IsnRefAccessCard = key - 4; p.IsnDoc = 5100003; p.KindDoc = 1; p.Due = "0.5100."; p.Hold = 0; });
            Database.Add<IMipaDigest>(db, p => { if (key != 0) p.Id = key - 5; p.DuePerson = $"0.5100.{n}."; });
        };

        // Two separate mutations give each table one row with a factory key and one with a
        // caller's negative key.
        await Database.MutateAsync(database.BehindTheGate, 5101, Add("a", 0));
        await Database.MutateAsync(database.BehindTheGate, 5101, Add("b", -10000));

        var keys = await ReadAsync(async db => new[]
        {
            await db.AsQueryable<IClassifTagCl>().Where(p => p.Name.StartsWith("Tag 5100")).Select(p => p.IsnClassifTag).ToListAsync(),
            await db.AsQueryable<IPassStopList>().Where(p => p.ClassifName.StartsWith("Stop 5100")).Select(p => p.IsnPassStopList).ToListAsync(),
            await db.AsQueryable<INtfyIndSubscription>().Where(p => p.IsnUser == 5101).Select(p => p.IsnNtfyIndSubscription).ToListAsync(),
            await db.AsQueryable<IRefAccessCard>().Where(p => p.IsnDoc == 5100003).Select(p => p.IsnRefAccessCard).ToListAsync(),
            await db.AsQueryable<IMipaDigest>().Where(p => p.DuePerson.StartsWith("0.5100.")).Select(p => p.Id).ToListAsync(),
        });
        // Each list must hold two distinct positive keys, which means both kinds of provisional
        // key were replaced by numbers from the database.
        Assert.All(keys, p => Assert.Equal(2, p.Distinct().Count(k => k > 0)));
    }

    [Fact]
    public async Task LicenceRowIsSavedByItsLogicBehindTheGateAndRefusedAtIt()
    {
        // Technical rights by position: 26 system parameters.
        await database.AddUserAsync(5102, "1", new string('0', 25) + "1");
        // User 5102 has a one at technical position 26 (25 zeros then a one). User 5103 has no
        // technical rights string.
        await database.AddUserAsync(5103, "1");
        Action<IDataContext> Add(string serial) => db => Database.Add<ILicense>(db, p => p.SerialNumber = serial);

        // Each attempt differs in one thing. 5103 lacks the right and is refused with NO_RIGHT
        // behind the gate. 5102 has the right but goes through database.Provider and gets a
        // LicenseException. Only 5102 behind the gate saves.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 5103, Add("5100-A")));
        Assert.Equal("NO_RIGHT", refused.GetCode());
        await Assert.ThrowsAsync<LicenseException>(() => Database.MutateAsync(database.Provider, 5102, Add("5100-B")));
        await Database.MutateAsync(database.BehindTheGate, 5102, Add("5100-C"));

        // Only the C serial exists, so neither refusal left a row.
        Assert.Equal(["5100-C"], await ReadAsync(db => db.AsQueryable<ILicense>().Where(p => p.SerialNumber.StartsWith("5100-")).Select(p => p.SerialNumber).ToListAsync()));
    }

    [Fact]
    public async Task AdministratorGivesAUserAnAbsoluteRightWithItsDepartments()
    {
        // Technical rights by position: 1 users.
        await database.AddUserAsync(5104, "1", "1");
        // User 5104's technical string 1 gives it the users right at position 1. User 5105 gets
        // the rights string 0.
        await database.AddUserAsync(5105, "0");
        // User 5105 is given a name in both ClassifName and SurnamePatron and marked not deleted
        // before it is edited.
        await database.SeedAsync(db => { var user = db.UserCls.Single(p => p.IsnLclassif == 5105); user.ClassifName = user.SurnamePatron = "User 5105"; user.Deleted = 0; });

        // Users are administered the usual way (not by the security administrators alone).
        await SetTechAdminTypeAsync("0");
        // try/finally restores the parameter even when the mutation throws, because the setting is
        // shared by every test on this database.
        try
        {
            // The 5th right, resolutions, given with its department.
            await Database.MutateAsync(database.BehindTheGate, 5104, db =>
            {
                // The rights string 00001 sets position 5, and the department row below grants it
                // with FuncNum 5 on 0.5105.
                db.UserCls.Single(p => p.IsnLclassif == 5105).DeloRights = "00001";
                Database.Add<IUserDep>(db, p => { p.IsnLclassif = 5105; p.FuncNum = 5; p.Due = "0.5105."; p.Deep = 0; p.Allowed = 1; });
            });
        }
        finally
        {
            await SetTechAdminTypeAsync(null);
        }

        Assert.Equal("00001", await ReadAsync(db => db.UserCls.Where(p => p.IsnLclassif == 5105).Select(p => p.DeloRights).SingleAsync()));
    }

    [Fact]
    public async Task OwnerColumnsTakeTheirRowsWithoutAForeignKeyOfOneKind()
    {
        // Rights by position: 22 edit citizens; technical 16 citizens; of the card 14 read, 16 delete files.
        await database.AddUserAsync(5107, new string('0', 21) + "1", new string('0', 15) + "1");
        // The rights string is 21 zeros and a 1, setting position 22. The technical string is 15
        // zeros and a 1, setting position 16.
        await database.SeedAsync(db =>
        {
            // 13 zeros followed by 101 is a 16-character function list with ones at 14 and 16,
            // matching the two card docgroup rows added next.
            db.UserCards.Single(p => p.IsnLclassif == 5107).Funclist = new string('0', 13) + "101";
            foreach (var funcNum in new[] { 14, 16 })
                Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 5107; p.DueCard = "0.5107."; p.FuncNum = funcNum; p.Due = "0.5107.1."; p.Allowed = 1; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 5100100; p.Due = "0.5107.1."; p.ClassifName = "Docgroup 5107"; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 5100101; p.KindDoc = 1; p.DueDocgroup = "0.5107.1."; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 5107; p.IsnDoc = 5100101; });
            Database.Add<IRefFile>(db, p =>
            {
                // The file belongs to document 5100101 through both IsnObject and IsnRefDoc.
                // Handle([1]) is one byte of content.
                p.IsnRefFile = 5100102; p.IsnObject = 5100101; p.IsnRefDoc = 5100101; p.KindDoc = 1; p.RefFileType = 1; p.Name = "5107.txt"; p.Contents = new Handle([1]);
            });
            Database.Add<IRefFileAccess>(db, p => { p.IsnFileaccess = 5100103; p.IsnRefFile = 5100102; p.DueDep = "0.5107."; });
            Database.Add<IRefFileEds>(db, p => { p.IsnRefFileEds = 5100104; p.IsnRefFile = 5100102; p.IdCertificate = "C-5107"; });
            Database.Add<ICitizen>(db, p => { p.IsnCitizen = 5100105; p.CitizenSurname = "Citizen 5107"; p.Deleted = 0; });
        });

        // A citizen's address (owner kind 109) names no organization.
        await Database.MutateAsync(database.BehindTheGate, 5107, db => Database.Add<IAddress>(db, p =>
        {
            // The address key is provisional. The check below looks for a positive key, so the
            // save must have replaced it.
            p.IsnAddress = -10001; p.IsnOwner = 5100105; p.KindOwner = 109; p.Ordernum = 1; p.Addres = "Street 5107";
        }));
        // A file is deleted with its access rows and signatures.
        await Database.MutateAsync(database.BehindTheGate, 5107, db => db.SetDeletedState(db.RefFiles.Single(p => p.IsnRefFile == 5100102)));

        // The address must exist for owner 5100105 and kind 109 under a positive key. Deleting
        // only the file must also have removed its access row and its signature row.
        Assert.True(await ReadAsync(db => db.AsQueryable<IAddress>().AnyAsync(p => p.IsnOwner == 5100105 && p.KindOwner == 109 && p.IsnAddress > 0)));
        Assert.False(await ReadAsync(db => db.RefFiles.AnyAsync(p => p.IsnRefFile == 5100102)));
        Assert.False(await ReadAsync(db => db.RefFileAccesses.AnyAsync(p => p.IsnRefFile == 5100102)));
        Assert.False(await ReadAsync(db => db.RefFileEds.AnyAsync(p => p.IsnRefFile == 5100102)));
    }
}
