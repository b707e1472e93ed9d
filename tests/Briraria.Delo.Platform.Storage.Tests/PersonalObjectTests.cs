/*
 * Drives one user's objects through Database.MutateAsync on the BehindTheGate provider, then reads
 * the stored rows back in a fresh scope. These objects are folders with their access rows, cards
 * filed into folders, sessions, lists with items and audit events. New rows are added under
 * negative keys, and the save replaces them with positive numbers. Rows in one save that share a
 * negative key end up linked by the same positive number. Each test uses its own user numbers, so
 * rows from other tests in the shared database do not match its reads.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Users' personal objects through the mutation pipeline, behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class PersonalObjectTests(Database database)
{
    [Fact]
    public async Task OwnFolderIsSavedWithItsCreateDateAndAnotherUsersFolderIsRefused()
    {
        await database.AddUserAsync(141, "0");
        await database.AddUserAsync(142, "0");
        // Five minutes before now, so the check on CreateDate only needs a date near the save, not
        // one after this exact instant.
        var before = DateTime.UtcNow.AddMinutes(-5);

        // The folder is shared with 142 in the same save; its owner gets every right of it.
        await Database.MutateAsync(database.BehindTheGate, 141, db =>
        {
            // -10001 is a temporary key. The access row below names the same value, so after the
            // save it points at the folder's new positive key.
            Database.Add<IUfolder>(db, p => { p.IsnRefUfolder = -10001; p.IsnUser = 141; p.FolderName = "Mine"; p.FolderKind = UserFolderKind.DocRcKind; });
            Database.Add<IUfolderAccess>(db, p => { p.IsnUfolder = -10001; p.IsnGrantee = 142; p.CanUpdate = 1; });
        });
        var own = await ReadAsync(db => db.Ufolders.AsNoTracking().SingleAsync(p => p.IsnUser == 141 && p.FolderName == "Mine"));
        Assert.True(own.IsnRefUfolder > 0);
        Assert.True(own.CreateDate > before);
        var access = await ReadAsync(db => db.UfolderAccesses.Where(p => p.IsnUfolder == own.IsnRefUfolder).OrderBy(p => p.IsnGrantee).ToListAsync());
        // The save adds an owner row for 141 with all three rights. The grantee keeps only
        // CanUpdate, and its unset rights read as 0 through ?? 0.
        Assert.Equal([(141L, 1L, 1L, 1L), (142L, 1L, 0L, 0L)],
            access.Select(p => (p.IsnGrantee!.Value, p.CanUpdate ?? 0, p.CanDelete ?? 0, p.CanAdmin ?? 0)));

        // The owner renames it by that row.
        await Database.MutateAsync(database.BehindTheGate, 141, db =>
        {
            // Loaded without AsNoTracking, so the name changed on the tracked entity is what the
            // save writes.
            var folder = db.Ufolders.Single(p => p.IsnRefUfolder == own.IsnRefUfolder);
            folder.FolderName = "Mine, renamed";
        });
        Assert.True(await ReadAsync(db => db.Ufolders.AnyAsync(p => p.FolderName == "Mine, renamed")));

        // A user may create folders for themselves only.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 142,
            db => Database.Add<IUfolder>(db, p => { p.IsnRefUfolder = -10001; p.IsnUser = 141; p.FolderName = "Planted"; p.FolderKind = UserFolderKind.DocRcKind; })));
        Assert.Equal("TASK_0", refused.GetCode());
        // The refused save wrote nothing: no "Planted" folder exists afterwards.
        Assert.False(await ReadAsync(db => db.Ufolders.AnyAsync(p => p.FolderName == "Planted")));
    }

    [Fact]
    public async Task CardsArePutIntoTheUsersFolderEachUnderANumberOfItsOwn()
    {
        await database.AddUserAsync(5040, "0");
        // The folder is created through the pipeline first so that it has its positive key, which
        // the links below then reference directly.
        await Database.MutateAsync(database.BehindTheGate, 5040, db => Database.Add<IUfolder>(db, p =>
        {
            p.IsnRefUfolder = -10001; p.IsnUser = 5040; p.FolderName = "Read later"; p.FolderKind = UserFolderKind.DocRcKind;
        }));
        var folder = (await ReadAsync(db => db.Ufolders.SingleAsync(p => p.IsnUser == 5040))).IsnRefUfolder;
        // The cards and user 5040's read-view rows are seeded directly with fixed keys.
        await database.SeedAsync(db =>
        {
            foreach (var doc in new long[] { 5000402, 5000403 })
            {
                Database.Add<IDocRc>(db, p => { p.IsnDoc = doc; p.KindDoc = 1; });
                Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 5040; p.IsnDoc = doc; });
            }
        });

        // Each card is filed in a separate save, each with the same temporary key -10001. The
        // check on Isn below shows that every save still draws a distinct positive number.
        foreach (var doc in new long[] { 5000402, 5000403 })
            await Database.MutateAsync(database.BehindTheGate, 5040,
                db => Database.Add<IRefUfolder>(db, p => { p.Isn = -10001; p.IsnRefUfolder = folder; p.IsnRefDoc = doc; p.KindDoc = 1; }));

        var rows = await ReadAsync(db => db.RefUfolders.Where(p => p.IsnRefUfolder == folder).OrderBy(p => p.IsnRefDoc).ToListAsync());
        Assert.Equal([5000402L, 5000403L], rows.Select(p => p.IsnRefDoc!.Value));
        // The test never sets CreateWho, so the save fills it with the acting user.
        Assert.All(rows, p => Assert.Equal(5040L, p.CreateWho));
        Assert.Equal(2, rows.Select(p => p.Isn).Where(p => p > 0).Distinct().Count());
    }

    [Fact]
    public async Task SessionsOfOneUserAreKeptApartByTheirNumbers()
    {
        // An administrator with the technical right of users (1).
        await database.AddUserAsync(5041, "1", "1");
        await database.AddUserAsync(5042, "0");

        // Administrator 5041 acts on sessions of another user, 5042.
        await Database.MutateAsync(database.BehindTheGate, 5041, db =>
        {
            Database.Add<IWapiSession>(db, p => { p.IslSid = -10001; p.Uisn = 5042; });
            Database.Add<IWapiSession>(db, p => { p.IslSid = -10002; p.Uisn = 5042; p.App = "Web"; });
        });

        var sessions = await ReadAsync(db => db.WapiSessions.Where(p => p.Uisn == 5042).ToListAsync());
        Assert.Equal([null, "Web"], sessions.Select(p => p.App).Order());
        // Two temporary keys in one save become two distinct positive IslSid values.
        Assert.Equal(2, sessions.Select(p => p.IslSid).Where(p => p > 0).Distinct().Count());

        // The administrator closes one: its event names the sessions' table in the registry.
        await Database.MutateAsync(database.BehindTheGate, 5041, db => db.SetDeletedState(db.WapiSessions.Single(p => p.Uisn == 5042 && p.App == "Web")));
        // Only the session without App remains, so the deletion matched just the "Web" row.
        Assert.Equal([null], await ReadAsync(db => db.WapiSessions.Where(p => p.Uisn == 5042).Select(p => p.App).ToListAsync()));
    }

    [Fact]
    public async Task NewListIsNumberedAndItsItemsCarryTheNumber()
    {
        await database.AddUserAsync(5900, "0");

        // A root list names itself as its root.
        await Database.MutateAsync(database.BehindTheGate, 5900, db =>
        {
            // RefIsnList repeats the temporary key, so after the save it equals the list's own new
            // number, as checked below.
            Database.Add<IUserLists>(db, p => { p.IsnList = -10001; p.RefIsnList = -10001; p.IsnLclassif = 5900; p.Name = "Partners"; p.ClassifId = 104; p.Weight = 1; });
            // Items name their list by the same temporary key and are stored under its positive
            // number.
            Database.Add<IListItems>(db, p => { p.IsnList = -10001; p.RefIsn = 5900001; });
            Database.Add<IListItems>(db, p => { p.IsnList = -10001; p.RefIsn = 5900002; });
        });

        var list = await ReadAsync(db => db.UserLists.AsNoTracking().Include(p => p.ListItems).SingleAsync(p => p.IsnLclassif == 5900));
        Assert.True(list.IsnList > 0);
        Assert.Equal(list.IsnList, list.RefIsnList);
        Assert.Equal([5900001L, 5900002L], list.ListItems.Select(p => p.RefIsn!.Value).Order());

        // Its owner deletes it, with its items, through the classifier routine.
        await Database.MutateAsync(database.BehindTheGate, 5900, db => db.SetDeletedState(db.UserLists.Include(p => p.ListItems).Single(p => p.IsnLclassif == 5900)));
        // Include loads the items so that they are tracked with the list. Afterwards no list of
        // user 5900 remains.
        Assert.False(await ReadAsync(db => db.UserLists.AnyAsync(p => p.IsnLclassif == 5900)));
    }

    [Fact]
    public async Task UserWritesAnAuditEventAboutItself()
    {
        await database.AddUserAsync(5901, "0");

        // IsnWho and EventDate are left unset here, and the checks below show the save fills them.
        await Database.MutateAsync(database.BehindTheGate, 5901, db => Database.Add<IUserAudit>(db, p => { p.IsnUser = 5901; p.EventKind = UserAuditEventKind.UserRecord; }));

        var audit = await ReadAsync(db => db.AsQueryable<IUserAudit>().SingleAsync(p => p.IsnUser == 5901));
        Assert.True(audit.IsnEvent > 0);
        Assert.Equal(((long?)5901, (UserAuditEventKind?)UserAuditEventKind.UserRecord), (audit.IsnWho, audit.EventKind));
        Assert.NotNull(audit.EventDate);
    }

    /// <summary>
    /// Each read opens its own async scope and data context and disposes it afterwards. It
    /// therefore reads from the database instead of reusing entities tracked by an earlier context.
    /// </summary>
    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
