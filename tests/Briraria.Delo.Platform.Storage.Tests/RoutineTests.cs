/*
 * Drives database routines through the storage layer's mutation pipeline and helper services, and
 * checks what they leave in a database that the whole collection shares. Each test uses keys built
 * from its own number (401001, 401002 and so on for test 401), so its rows never meet another
 * test's rows. A test acts as a seeded user through MutateAsync, HelperAsync or
 * Database.MutateAsync on database.BehindTheGate, then reads the outcome through ReadAsync, which
 * opens a fresh scope of database.Provider. System parameters are set through SetSysParmsAsync,
 * which also drops their cached copies, and every test that sets them clears them again in a
 * finally block.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.AppCache;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using LazyCache;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// The database's routines (model/schema.sql) reached through the logic that calls them: joining
/// classifier records, the logical delete and restore of a card, the protection of a project
/// visa's date, the columns of extra attributes, moving an official to a cabinet.
/// </summary>
[Collection(nameof(Database))]
public class RoutineTests(Database database)
{
    // Absolute rights by position: 1 the administrator.
    private const string Admin = "1";

    /// <summary>
    /// Joins organization 401002 into 401001 and checks that the contact, the department's due link
    /// and the extra-attribute values are moved or removed.
    /// </summary>
    [Fact]
    public async Task JoiningTwoOrganizationsMovesTheirReferencesToTheMainOne()
    {
        // Technical rights by position: 3 organizations.
        await database.AddUserAsync(401, Admin, "001");
        // The seeded organizations hang under IsnHighNode 0, so the root record 0 has to exist
        // first. RootOrganizationAsync adds it only once for all tests.
        await RootOrganizationAsync();
        await database.SeedAsync(db =>
        {
            // Both records are leaves (IsNode 1) on layer 1 under the root, and each due is the
            // root's "0." followed by the record's key.
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 401001; p.Due = "0.401001."; p.IsnHighNode = 0; p.Layer = 1; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Main 401"; });
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 401002; p.Due = "0.401002."; p.IsnHighNode = 0; p.Layer = 1; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Second 401"; });
            // The contact belongs to the organization being joined away, so the join must repoint
            // its IsnOrganiz.
            Database.Add<IContact>(db, p => { p.IsnContact = 401003; p.IsnOrganiz = 401002; p.Ordernum = 1; p.Surname = "Clerk 401"; });
            // The department refers to the organization by due rather than by key, so this row
            // checks that due links are rewritten as well.
            Database.Add<IDepartment>(db, p => { p.IsnNode = 401004; p.Due = "0.401004."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Office 401"; p.DueLinkOrganiz = "0.401002."; });
            // An extra-attribute value row of the second organization. The assertion expects no
            // such row afterwards.
            Database.Add<IArOrganizValue>(db, p => p.IsnNode = 401002);
        });

        // The rename is saved in the same mutation as the join, and the check on the organization
        // names later shows that both were saved.
        await MutateAsync(401, db => db.OrganizCls.Single(p => p.IsnNode == 401001).ClassifName = "Joined 401",
            context => context.AddArgument(new CustomArgumentClassifJoin { isnLclassif = 401001, isnLclassifsForJoin = [401002] }));

        var (contact, department, organizations, values) = await ReadAsync(async db => (
            await db.Contacts.SingleAsync(p => p.IsnContact == 401003),
            await db.Departments.SingleAsync(p => p.IsnNode == 401004),
            await db.OrganizCls.Where(p => p.IsnNode == 401001 || p.IsnNode == 401002).Select(p => p.ClassifName).ToListAsync(),
            await db.ArOrganizValues.CountAsync(p => p.IsnNode == 401002)));
        // The contact and the linked department now name the main organization, by its key and by
        // its due; the second one is gone with its extra attributes.
        Assert.Equal((401001L, "0.401001."), (contact.IsnOrganiz, department.DueLinkOrganiz));
        // The query covers both keys, so a single name means 401002 is gone and 401001 carries the
        // new name.
        Assert.Equal(["Joined 401"], organizations);
        // Counts value rows still keyed to 401002. Zero means they went with the joined record.
        Assert.Equal(0, values);
    }

    /// <summary>
    /// Two joins that must fail, each checked for leaving every row as it was.
    /// </summary>
    [Fact]
    public async Task JoinIsRefusedWholeForARecordWithRecordsUnderItOrForTheMainOneItself()
    {
        await database.AddUserAsync(402, Admin, "001");
        await RootOrganizationAsync();
        await database.SeedAsync(db =>
        {
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 402001; p.Due = "0.402001."; p.IsnHighNode = 0; p.Layer = 1; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Main 402"; });
            // IsNode 0 marks the holding as a node with a record below it. That record is the
            // branch in the next row, linked by IsnHighNode and by a due that starts with the
            // holding's due.
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 402002; p.Due = "0.402002."; p.IsnHighNode = 0; p.Layer = 1; p.IsNode = 0; p.Deleted = 0; p.ClassifName = "Holding 402"; });
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 402003; p.Due = "0.402002.402003."; p.IsnHighNode = 402002; p.Layer = 2; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Branch 402"; });
            // A contact of the holding. If the failed join were not undone as a whole, it would
            // end up on 402001.
            Database.Add<IContact>(db, p => { p.IsnContact = 402004; p.IsnOrganiz = 402002; p.Ordernum = 1; p.Surname = "Clerk 402"; });
        });
        // Each call opens its own scope and context, so the first refused attempt leaves nothing
        // pending in the second.
        Task Join(long second) => MutateAsync(402, db => db.OrganizCls.Single(p => p.IsnNode == 402001).ClassifName = "Joined 402",
            context => context.AddArgument(new CustomArgumentClassifJoin { isnLclassif = 402001, isnLclassifsForJoin = [second] }));

        // The holding has a branch under it: its contact, moved before that was found, goes back.
        var nested = await Assert.ThrowsAsync<BusinessLogicException>(() => Join(402002));
        // Joining the main organization into itself would delete it.
        var itself = await Assert.ThrowsAsync<BusinessLogicException>(() => Join(402001));

        // Both refusals carry the same code, so the two cases can only be told apart by the key
        // passed to Join.
        Assert.Equal(("CLASSIF_JOIN_ERROR", "CLASSIF_JOIN_ERROR"), (nested.GetCode(), itself.GetCode()));
        var (contact, organizations) = await ReadAsync(async db => (
            await db.Contacts.SingleAsync(p => p.IsnContact == 402004),
            await db.OrganizCls.Where(p => p.Due.StartsWith("0.402")).OrderBy(p => p.IsnNode).Select(p => p.ClassifName).ToListAsync()));
        // The contact still names the holding, which shows the move made before the refusal was
        // undone.
        Assert.Equal(402002L, contact.IsnOrganiz);
        // Ordered by key (402001, 402002, 402003). All three survive, and "Main 402" keeps its old
        // name because the rename was undone too.
        Assert.Equal(["Main 402", "Holding 402", "Branch 402"], organizations);
    }

    /// <summary>
    /// Joins contact 403003 into 403002 within one organization and checks that a department that
    /// referred to the merged contact is repointed.
    /// </summary>
    [Fact]
    public async Task ContactsOfAnOrganizationAreJoinedIntoOne()
    {
        await database.AddUserAsync(403, Admin, "001");
        await RootOrganizationAsync();
        await database.SeedAsync(db =>
        {
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 403001; p.Due = "0.403001."; p.IsnHighNode = 0; p.Layer = 1; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Supplier 403"; });
            Database.Add<IContact>(db, p => { p.IsnContact = 403002; p.IsnOrganiz = 403001; p.Ordernum = 1; p.Surname = "Clerk 403"; });
            // The contact that is to be merged away.
            Database.Add<IContact>(db, p => { p.IsnContact = 403003; p.IsnOrganiz = 403001; p.Ordernum = 2; p.Surname = "Clerk 403 again"; });
            // The department refers to the contact that disappears, so the join must move its
            // IsnContact to the surviving contact.
            Database.Add<IDepartment>(db, p => { p.IsnNode = 403004; p.Due = "0.403004."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Group 403"; p.IsnContact = 403003; });
        });

        // isnContact names the surviving contact, and isnContactsForJoin lists the contacts merged
        // into it.
        await MutateAsync(403, db => db.OrganizCls.Single(p => p.IsnNode == 403001).ClassifName = "Supplier 403 joined",
            context => context.AddArgument(new CustomArgumentContactJoin { isnContact = 403002, isnContactsForJoin = [403003] }));

        var (contacts, department) = await ReadAsync(async db => (
            await db.Contacts.Where(p => p.IsnOrganiz == 403001).Select(p => p.IsnContact).ToListAsync(),
            await db.Departments.SingleAsync(p => p.IsnNode == 403004)));
        // Only the surviving contact is left on the organization.
        Assert.Equal([403002L], contacts);
        // The department now refers to the surviving contact.
        Assert.Equal(403002L, department.IsnContact);
    }

    /// <summary>
    /// The same contact join, but with a mutation that only loads the organization and changes
    /// nothing on it.
    /// </summary>
    [Fact]
    public async Task ContactsAreJoinedOnAnOrganizationLeftAsItIs()
    {
        await database.AddUserAsync(1443, Admin, "001");
        await RootOrganizationAsync();
        await database.SeedAsync(db =>
        {
            // One organization with two contacts. Nothing else refers to either contact.
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 144301; p.Due = "0.144301."; p.IsnHighNode = 0; p.Layer = 1; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Supplier 1443"; });
            Database.Add<IContact>(db, p => { p.IsnContact = 144302; p.IsnOrganiz = 144301; p.Ordernum = 1; p.Surname = "Clerk 1443"; });
            Database.Add<IContact>(db, p => { p.IsnContact = 144303; p.IsnOrganiz = 144301; p.Ordernum = 2; p.Surname = "Clerk 1443 again"; });
        });

        // The host asks for the join on the organization, which itself stays unchanged.
        await MutateAsync(1443, db => db.OrganizCls.Single(p => p.IsnNode == 144301),
            context => context.AddArgument(new CustomArgumentContactJoin { isnContact = 144302, isnContactsForJoin = [144303] }));

        // Only 144302 remains, so the join ran although the organization itself had no change to
        // save.
        Assert.Equal([144302L], await ReadAsync(db => db.Contacts.Where(p => p.IsnOrganiz == 144301).Select(p => p.IsnContact).ToListAsync()));
    }

    /// <summary>
    /// Moves one of two sibling suppliers with ChangeRecordWeightAsync and checks the resulting
    /// order and the returned weight.
    /// </summary>
    [Fact]
    public async Task OrganizationMovedToTheMiddleTakesItsNeighboursWeight()
    {
        await database.AddUserAsync(1442, Admin, "001");
        await RootOrganizationAsync();
        // The parent is saved in a SeedAsync of its own, before the children that point to it
        // through IsnHighNode and their dues.
        await database.SeedAsync(db => Database.Add<IOrganizCl>(db, p => { p.IsnNode = 144200; p.Due = "0.144200."; p.IsnHighNode = 0; p.Layer = 1; p.IsNode = 0; p.Deleted = 0; p.ClassifName = "Suppliers 1442"; }));
        await database.SeedAsync(db =>
        {
            // The siblings start with weights 3 and 7, so 144201 comes first when ordered by
            // weight.
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 144201; p.Due = "0.144200.144201."; p.IsnHighNode = 144200; p.Layer = 2; p.IsNode = 1; p.Deleted = 0; p.Weight = 3; p.ClassifName = "Supplier 1442"; });
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 144202; p.Due = "0.144200.144202."; p.IsnHighNode = 144200; p.Layer = 2; p.IsNode = 1; p.Deleted = 0; p.Weight = 7; p.ClassifName = "Supplier 1442 too"; });
        });

        // Captured by the lambda below, so the weight returned by the helper can be compared with
        // the stored one.
        long weight = 0;
        // Arguments are the table's entity name, the record key, the direction and the user's
        // context. The record with weight 7 is the one moved.
        await HelperAsync(1442, async (helper, context) => weight = await helper.ChangeRecordWeightAsync(nameof(IOrganizCl), 144202, WeightChangeDirection.ToMiddle, context));

        // The moved supplier now comes before the one whose weight it took, and the weight that it
        // returns is the stored one.
        var weights = await ReadAsync(db => db.OrganizCls.Where(p => p.IsnNode == 144201 || p.IsnNode == 144202).OrderBy(p => p.Weight).Select(p => new { p.IsnNode, p.Weight }).ToListAsync());
        // Ordered by weight, 144202 now comes before 144201, the reverse of the seeded 3 and 7.
        // IsnNode is nullable, hence Value.
        Assert.Equal([144202L, 144201L], weights.Select(p => p.IsnNode!.Value));
        // weights[0] is the moved record, so its stored weight must equal the value that
        // ChangeRecordWeightAsync returned.
        Assert.Equal(weights[0].Weight, weight);
    }

    /// <summary>
    /// Covers a card's logical delete, restore, delete again and final removal, and checks the
    /// protocol rows that these steps leave.
    /// </summary>
    [Fact]
    public async Task DeletedCardIsListedAsDeletedAndRestored()
    {
        // The user works in the card 0.404. and holds there DelRc (the fourth card function).
        await database.AddUserAsync(404, "0");
        // The user's existing card row is marked deleted and replaced with one for due 0.404.,
        // made the home card.
        await database.SeedAsync(db =>
        {
            // Single requires exactly one card row for user 404 before it is replaced.
            var card = db.UserCards.Single(p => p.IsnLclassif == 404);
            db.SetDeletedState(card);
            Database.Add<IUserCard>(db, p => { p.IsnLclassif = 404; p.Due = "0.404."; p.HomeCard = 1; p.Funclist = "0001"; });
            // Grants card function 4 on the docgroup 0.404.1. within card 0.404.
            Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 404; p.DueCard = "0.404."; p.FuncNum = 4; p.Due = "0.404.1."; p.Allowed = 1; });
            // The registering card: a department with CardFlag 1 whose due equals the user card's
            // due.
            Database.Add<IDepartment>(db, p => { p.IsnNode = 404001; p.Due = "0.404."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 404"; p.ClassifName = "Card 404"; p.Deleted = 0; });
            // A docgroup below the card's due. The card row below is registered in it.
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 404002; p.Due = "0.404.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Orders 404"; p.Shablon = "{2}"; p.AccessMode = 0; });
            // A security level 404 row, because the card below names Securlevel 404.
            Database.Add<ISecurityCl>(db, p => { p.Securlevel = 404; p.Weight = 404; p.Deleted = 0; });
            // FreeNum, DocDate and DueDocgroup set here are the values expected later in the
            // deleted-cards listing.
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 404003; p.DueDocgroup = "0.404.1."; p.DocDate = new DateTime(2026, 4, 4); p.FreeNum = "4/404"; p.IsnCardReg = 404001; p.KindDoc = 3; p.Specimen = "1"; p.Securlevel = 404; p.AccessMode = 0; p.EDocument = 0; p.IsnDocvid = 0; });
            // A read-view row that links user 404 to the card.
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 404; p.IsnDoc = 404003; });
        });

        // Arguments are the card key, the reason, null and false, followed by the user's context.
        await HelperAsync(404, (helper, context) => helper.LogicalDeleteDocRcAsync(404003, "Duplicate", null, false, context));
        // AsNoTracking, since the row is only read for its values.
        var deleted = await ReadAsync(db => db.DocsDeleted.AsNoTracking().SingleAsync(p => p.IsnDoc == 404003));
        // The card is listed with its number and date, why and by whom it was deleted.
        Assert.Equal(("0.404.1.", "4/404", new DateTime(2026, 4, 4), "Duplicate", 404L),
            (deleted.DueDocgroup, deleted.FreeNum, deleted.DocDate, deleted.Reason, deleted.IsnUserDel));
        // DelDate is set at deletion time, so the test only checks that it is present.
        Assert.NotNull(deleted.DelDate);

        // Restoring removes the listing row and keeps the card, as the next two checks show.
        await HelperAsync(404, (helper, context) => helper.LogicalRestoreDocRcAsync(404003, context));
        Assert.False(await ReadAsync(db => db.DocsDeleted.AnyAsync(p => p.IsnDoc == 404003)));
        Assert.True(await ReadAsync(db => db.DocRcs.AnyAsync(p => p.IsnDoc == 404003)));

        // Deleted again, then for good: the card and its listing are gone.
        await HelperAsync(404, (helper, context) => helper.LogicalDeleteDocRcAsync(404003, "Duplicate", null, false, context));
        // EndRcAsync after a logical delete removes both the card and its listing.
        await HelperAsync(404, (helper, context) => helper.EndRcAsync(404003, "Duplicate", false, context));
        Assert.False(await ReadAsync(db => db.DocsDeleted.AnyAsync(p => p.IsnDoc == 404003)));
        Assert.False(await ReadAsync(db => db.DocRcs.AnyAsync(p => p.IsnDoc == 404003)));

        // All four are in the extended protocol (written in the background), which other tests
        // read from its first row: the rows are removed once they are there.
        for (var i = 0; i < 50 && await ReadAsync(db => db.ExtProts.CountAsync(p => p.IsnObject == 404003)) < 4; i++)
            await Task.Delay(100);
        // ExecuteDeleteAsync returns the number of rows removed, so one call both asserts the four
        // protocol rows and cleans them up. The loop above waits up to 50 × 100 ms for them to
        // appear.
        Assert.Equal(4, await ReadAsync(db => db.ExtProts.Where(p => p.IsnObject == 404003).ExecuteDeleteAsync()));
    }

    /// <summary>
    /// Checks that, with date protection on, a change that moves a visa's date further back is
    /// refused and the stored date stays.
    /// </summary>
    [Fact]
    public async Task ProtectedVisaDateIsNotChanged()
    {
        // Absolute rights by position: 11 visas of projects, for the viser.
        await database.AddUserAsync(410, "00000000001");
        await database.SeedAsync(db =>
        {
            // Grants the user function 11 on due 0.410.1., the viser department seeded in the next
            // row.
            Database.Add<IUserDep>(db, p => { p.IsnLclassif = 410; p.FuncNum = 11; p.Due = "0.410.1."; p.Allowed = 1; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 410001; p.Due = "0.410.1."; p.IsNode = 1; p.ClassifName = "Viser 410"; p.Deleted = 0; });
            Database.Add<IVisaTypeCl>(db, p => { p.IsnLclassif = 410002; p.Weight = 1; p.ClassifName = "Agreed 410"; });
            // The current project (CurrentFlag 1) that the visa belongs to.
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 410003; p.CurrentFlag = 1; p.DueDocgroup = "0.410."; p.PrjStage = 1; });
            // Read-view row that links user 410 to the project.
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 410; p.IsnPrj = 410003; });
            // A visa given by the viser's due and dated ten days before today. The change below
            // moves it one more day back.
            Database.Add<IPrjVisaSign>(db, p => { p.IsnPrjVisaSign = 410004; p.IsnPrj = 410003; p.Kind = VisaSignKind.Visa; p.DuePerson = "0.410.1."; p.Weight = 1; p.WaitFlag = 0; p.IsnVisaType = 410002; p.RepDate = DateTime.Today.AddDays(-10); });
        });

        // Turns date protection on. The finally block clears it whatever the outcome.
        await SetSysParmsAsync(("PRJ_VS_DATE_PROTECTED", "Y"));
        // The refusal is asserted inside the try, so the parameter is cleared even when the
        // assertion fails.
        try
        {
            // The viser may not put the date of a visa given ten days ago a day back.
            var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 410,
                db => db.PrjVisaSigns.Single(p => p.IsnPrjVisaSign == 410004).RepDate = DateTime.Today.AddDays(-11)));

            // The refusal is recognised by its code, not by its message.
            Assert.Equal("TASK_102", refused.GetCode());
        }
        finally
        {
            // A null value deletes the parameter row, so the database falls back to having no such
            // parameter.
            await SetSysParmsAsync(("PRJ_VS_DATE_PROTECTED", null));
        }
        // Read through a fresh scope, so the stored date is checked, not the refused change.
        Assert.Equal(DateTime.Today.AddDays(-10), await ReadAsync(db => db.PrjVisaSigns.Where(p => p.IsnPrjVisaSign == 410004).Select(p => p.RepDate).SingleAsync()));
    }

    /// <summary>
    /// Calls PrjVsDateProtectedAsync directly on three visas under several combinations of
    /// parameters. No user or mutation is involved.
    /// </summary>
    [Fact]
    public async Task VisaDateIsProtectedByTheSystemParametersOfTheDatabase()
    {
        await database.SeedAsync(db =>
        {
            // 405001 is a node department and 405002 lies under it by due and by IsnHighNode.
            Database.Add<IDepartment>(db, p => { p.IsnNode = 405001; p.Due = "0.405."; p.IsNode = 0; p.ClassifName = "Lawyers 405"; p.Deleted = 0; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 405002; p.Due = "0.405.1."; p.IsNode = 1; p.IsnHighNode = 405001; p.ClassifName = "Lawyer 405"; p.Deleted = 0; });
            // The due "0.4051." begins with the same characters as "0.405." but is not under it,
            // which checks the except-department rule against a plain text prefix match.
            Database.Add<IDepartment>(db, p => { p.IsnNode = 405003; p.Due = "0.4051."; p.IsNode = 1; p.ClassifName = "Clerk 4051"; p.Deleted = 0; });
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 405004; p.CurrentFlag = 1; p.DueDocgroup = "0.405."; p.PrjStage = 1; });
            // Visa 405005 belongs to the outsider and is dated three days ago.
            Database.Add<IPrjVisaSign>(db, p => { p.IsnPrjVisaSign = 405005; p.IsnPrj = 405004; p.Kind = VisaSignKind.Visa; p.DuePerson = "0.4051."; p.RepDate = DateTime.Today.AddDays(-3); });
            // Visa 405006 belongs to the person in the excepted department and is also three days
            // old.
            Database.Add<IPrjVisaSign>(db, p => { p.IsnPrjVisaSign = 405006; p.IsnPrj = 405004; p.Kind = VisaSignKind.Visa; p.DuePerson = "0.405.1."; p.RepDate = DateTime.Today.AddDays(-3); });
            // Visa 405007 is dated today and is expected never to be protected.
            Database.Add<IPrjVisaSign>(db, p => { p.IsnPrjVisaSign = 405007; p.IsnPrj = 405004; p.Kind = VisaSignKind.Visa; p.DuePerson = "0.4051."; p.RepDate = DateTime.Today; });
        });
        // A scope of the fixture's Provider. The parameters set below are read through it.
        await using var scope = database.Provider.CreateAsyncScope();
        var helper = scope.ServiceProvider.GetRequiredService<DataContextHelperService>();
        // The visas are loaded once and ordered by key, so each result array reads as 405005,
        // 405006, 405007.
        var visas = await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjVisaSigns.AsNoTracking()
            .Where(p => p.IsnPrj == 405004).OrderBy(p => p.IsnPrjVisaSign).ToListAsync();
        // SetSysParmsAsync touches only the parameters it is given, so values set by one call stay
        // in force for the next.
        async Task<bool[]> ProtectedAsync(params (string Name, string Value)[] parms)
        {
            // Sets the parameters and drops their cached copies before any visa is checked.
            await SetSysParmsAsync(parms);
            var result = new List<bool>();
            foreach (var visa in visas)
                result.Add(await helper.PrjVisaFunctions.PrjVsDateProtectedAsync(visa));
            // Spreads the list into an array so that Assert.Equal can compare it with the expected
            // array element by element.
            return [.. result];
        }

        // Every parameter used here is cleared in the finally block.
        try
        {
            // Off: no date is protected.
            Assert.Equal(new[] { false, false, false }, await ProtectedAsync(("PRJ_VS_DATE_PROTECTED", "N")));
            // On: dates before today are, except for the people of the excepted department (not
            // of another whose due merely begins alike).
            Assert.Equal(new[] { true, false, false }, await ProtectedAsync(("PRJ_VS_DATE_PROTECTED", "Y"), ("PRJ_VS_DATE_EXCEPT_DEPT", "405001")));
            // Dates of the last days allowed are not.
            Assert.Equal(new[] { false, false, false }, await ProtectedAsync(("PRJ_VS_DATE_PROTECTED", "1"), ("PRJ_VS_DATE_EXCEPT_DEPT", ""), ("PRJ_VS_DATE_PROTECTED_PAST_DAYS", "3")));
            // Protection stays "1" and no department is excepted. With 3 allowed past days the
            // three-day-old visas pass; with 2 both are protected, while today's visa never is.
            Assert.Equal(new[] { true, true, false }, await ProtectedAsync(("PRJ_VS_DATE_PROTECTED_PAST_DAYS", "2")));
        }
        finally
        {
            // Clears all three parameters so later tests start with none of them set.
            await SetSysParmsAsync(("PRJ_VS_DATE_PROTECTED", null), ("PRJ_VS_DATE_EXCEPT_DEPT", null), ("PRJ_VS_DATE_PROTECTED_PAST_DAYS", null));
        }
    }

    /// <summary>
    /// Adds an extra-attribute description and checks that matching columns appear, then
    /// force-deletes it and checks that they disappear.
    /// </summary>
    [Fact]
    public async Task ExtraAttributeGetsItsColumnsWhenAddedAndLosesThemWhenDeleted()
    {
        // Technical rights by position: 19 extra attributes.
        await database.AddUserAsync(406, Admin, "0000000000000000001");
        // Lists each table that has a column named contract_406 as "table.data_type", ordered by
        // table name. The column name is the lower-case ApiName.
        var columns = () => ReadAsync(db => db.Database.SqlQuery<string>($"select table_name || '.' || data_type as \"Value\" from information_schema.columns where column_name = 'contract_406' order by table_name").ToListAsync());

        // The row is added with key -10001. The stored key is read back by ApiName further down
        // rather than assumed.
        await Database.MutateAsync(database.BehindTheGate, 406,
            db => Database.Add<IArDescript>(db, p => { p.IsnArDescript = -10001; p.ApiName = "CONTRACT_406"; p.UiName = "Contract 406"; p.ArType = "text"; p.Owner = "R"; p.MaxLen = 40; p.Status = "R"; }));
        // The cards' and the projects' values have the column.
        Assert.Equal(["ar_prj_value.character varying", "ar_rc_value.character varying"], await columns());

        // The stored key is read back by ApiName for use in the delete below.
        var key = await ReadAsync(db => db.ArDescripts.Where(p => p.ApiName == "CONTRACT_406").Select(p => p.IsnArDescript).SingleAsync());
        // The delete runs with FORCE_DELETE_AR_DESCRIPT set in the context's UserData.
        await MutateAsync(406, db => db.SetDeletedState(db.ArDescripts.Single(p => p.IsnArDescript == key)),
            context => context.UserData["FORCE_DELETE_AR_DESCRIPT"] = true);

        // Both value tables have lost the column.
        Assert.Empty(await columns());
        // The description row itself is gone as well.
        Assert.False(await ReadAsync(db => db.ArDescripts.AnyAsync(p => p.ApiName == "CONTRACT_406")));
    }

    /// <summary>
    /// Two additions that must be refused. Neither may leave a description row or a column behind.
    /// </summary>
    [Fact]
    public async Task ExtraAttributeThatCannotHaveItsColumnIsNotAdded()
    {
        await database.AddUserAsync(407, Admin, "0000000000000000001");
        // Same shape as the addition in the previous test, with the name and type supplied by each
        // call.
        Task Add(string apiName, string arType) => Database.MutateAsync(database.BehindTheGate, 407,
            db => Database.Add<IArDescript>(db, p => { p.IsnArDescript = -10001; p.ApiName = apiName; p.UiName = apiName; p.ArType = arType; p.Owner = "R"; p.Status = "R"; }));

        // A type that has no column type, and the name of a column that the projects' values have.
        var unknownType = await Assert.ThrowsAsync<BusinessLogicException>(() => Add("COLOUR_407", "colour"));
        // ISN_PRJ clashes with a column that the projects' value table already has, although
        // "flag" is a usable type.
        var takenName = await Assert.ThrowsAsync<BusinessLogicException>(() => Add("ISN_PRJ", "flag"));

        // Both refusals share one code.
        Assert.Equal(("AR_DESCRIPT_ADD_ERROR", "AR_DESCRIPT_ADD_ERROR"), (unknownType.GetCode(), takenName.GetCode()));
        // Neither description row was saved.
        Assert.False(await ReadAsync(db => db.ArDescripts.AnyAsync(p => p.ApiName == "COLOUR_407" || p.ApiName == "ISN_PRJ")));
        // The cards' values, which had got the column first, do not keep it.
        Assert.Empty(await ReadAsync(db => db.Database.SqlQuery<string>($"select table_name as \"Value\" from information_schema.columns where column_name in ('isn_prj', 'colour_407') and table_name like 'ar_%' and table_name <> 'ar_prj_value'").ToListAsync()));
    }

    /// <summary>
    /// Moving a description to owner R, where a description with the same name already exists, must
    /// be refused and leave the owner as it was.
    /// </summary>
    [Fact]
    public async Task ExtraAttributeMovedToAnOwnerThatHasItsNameIsRefused()
    {
        await database.AddUserAsync(1445, Admin, "0000000000000000001");
        await database.SeedAsync(db =>
        {
            // Owner R already holds CONTRACT_1445.
            Database.Add<IArDescript>(db, p => { p.IsnArDescript = 144501; p.ApiName = "CONTRACT_1445"; p.UiName = "Contract 1445"; p.ArType = "text"; p.Owner = "R"; p.MaxLen = 40; p.Status = "R"; p.IsMultiline = 0; p.UiReadonly = 0; p.NoCopy = 0; });
            // The ApiName differs from the row above only in letter case. The refusal below shows
            // the two count as the same name.
            Database.Add<IArDescript>(db, p => { p.IsnArDescript = 144502; p.ApiName = "Contract_1445"; p.UiName = "Contract of a citizen 1445"; p.ArType = "text"; p.Owner = "C"; p.MaxLen = 40; p.Status = "C"; p.IsMultiline = 0; p.UiReadonly = 0; p.NoCopy = 0; });
        });

        // The rows are removed afterwards: the metadata of the extra attributes lists them all.
        try
        {
            // Changes only Owner, from C to R.
            var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 1445,
                db => db.ArDescripts.Single(p => p.IsnArDescript == 144502).Owner = "R"));

            // The refusal is recognised by its code.
            Assert.Equal("COLUMN_HAS_DOUBLE_VALUE", refused.GetCode());
            // The owner stays C, so the refused change was not saved.
            Assert.Equal("C", await ReadAsync(db => db.ArDescripts.Where(p => p.IsnArDescript == 144502).Select(p => p.Owner).SingleAsync()));
        }
        finally
        {
            // Cleanup runs in the finally block whatever the outcome, through ExecuteDelete in
            // SeedAsync.
            await database.SeedAsync(db => db.ArDescripts.Where(p => p.IsnArDescript == 144501 || p.IsnArDescript == 144502).ExecuteDelete());
        }
    }

    /// <summary>
    /// Moves one official to another cabinet with moveCabinet set and checks which folder items
    /// follow the official.
    /// </summary>
    [Fact]
    public async Task OfficialMovedToACabinetTakesTheItemsOfItsFoldersAlong()
    {
        // Technical rights by position: 10 departments and 18 cabinets, held below the root.
        await database.AddUserAsync(408, Admin, "000000000100000001");
        await database.SeedAsync(db =>
        {
            // Departments right (10) at the root due.
            Database.Add<IUserTech>(db, p => { p.IsnLclassif = 408; p.FuncNum = 10; p.Due = "0."; p.Allowed = 1; });
            // Cabinets right (18) at the root due.
            Database.Add<IUserTech>(db, p => { p.IsnLclassif = 408; p.FuncNum = 18; p.Due = "0."; p.Allowed = 1; });
            // Two cabinets. 408001 is where both officials start.
            Database.Add<ICabinet>(db, p => { p.IsnCabinet = 408001; p.Due = "0.408."; p.CabinetName = "Old 408"; });
            Database.Add<ICabinet>(db, p => { p.IsnCabinet = 408002; p.Due = "0.408."; p.CabinetName = "New 408"; });
            // Each cabinet has an Exec folder. The clerk's project item should move from 408003 to
            // 408004.
            Database.Add<IFolder>(db, p => { p.IsnFolder = 408003; p.IsnCabinet = 408001; p.FolderKind = CabinetFolderKind.Exec; p.UserCount = 1; });
            Database.Add<IFolder>(db, p => { p.IsnFolder = 408004; p.IsnCabinet = 408002; p.FolderKind = CabinetFolderKind.Exec; p.UserCount = 1; });
            // A node department with two officials. Both are in cabinet 408001.
            Database.Add<IDepartment>(db, p => { p.IsnNode = 408005; p.Due = "0.408."; p.IsNode = 0; p.ClassifName = "Office 408"; p.Deleted = 0; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 408006; p.Due = "0.408.1."; p.IsnHighNode = 408005; p.IsNode = 1; p.ClassifName = "Clerk 408"; p.Surname = "Clerk"; p.Duty = "Clerk"; p.CardFlag = 0; p.PostH = 0; p.Deleted = 0; p.IsnCabinet = 408001; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 408007; p.Due = "0.408.2."; p.IsnHighNode = 408005; p.IsNode = 1; p.ClassifName = "Other 408"; p.Deleted = 0; p.IsnCabinet = 408001; });
            // A project with one executor row for each official, and one folder item in the old
            // Exec folder for each executor.
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 408008; p.CurrentFlag = 1; p.DueDocgroup = "0.408."; p.PrjStage = 1; });
            Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = 408009; p.IsnPrj = 408008; p.DuePerson = "0.408.1."; });
            Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = 408010; p.IsnPrj = 408008; p.DuePerson = "0.408.2."; });
            Database.Add<IPrjFolderItem>(db, p => { p.IsnFolderItem = 408011; p.IsnPrj = 408008; p.IsnPrjExec = 408009; p.IsnFolder = 408003; });
            Database.Add<IPrjFolderItem>(db, p => { p.IsnFolderItem = 408012; p.IsnPrj = 408008; p.IsnPrjExec = 408010; p.IsnFolder = 408003; });
            // The clerk's dossier is in the old cabinet's folder of a kind that the new one lacks.
            Database.Add<IFolder>(db, p => { p.IsnFolder = 408013; p.IsnCabinet = 408001; p.FolderKind = CabinetFolderKind.MyFolder; p.UserCount = 1; });
            // A dossier whose access row names the clerk's due. Its folder item sits in the
            // MyFolder folder below.
            Database.Add<IDossier>(db, p => { p.IsnDossier = 408014; p.FreeNum = "408"; });
            Database.Add<IDosAcl>(db, p => { p.IsnDosAcl = 408015; p.IsnDossier = 408014; p.DueDep = "0.408.1."; });
            // A dossier folder item in the old cabinet's MyFolder folder.
            Database.Add<IDosFolderItem>(db, p => { p.IsnFolderItem = 408016; p.IsnDosAcl = 408015; p.IsnFolder = 408013; });
        });

        // Changes only the clerk's cabinet. The moveCabinet argument asks for the folder items to
        // move as well.
        await MutateAsync(408, db => db.Departments.Single(p => p.IsnNode == 408006).IsnCabinet = 408002,
            context => context.AddArgument(new CustomArgumentDepartmentCabinet { moveCabinet = true }));

        // The clerk's item is in the new cabinet's folder of its kind; the other official's stays,
        // and so does the dossier, which has no folder of its kind to go to.
        var (folders, dossierFolder) = await ReadAsync(async db => (
            await db.PrjFolderItems.Where(p => p.IsnPrj == 408008).OrderBy(p => p.IsnFolderItem).Select(p => p.IsnFolder).ToListAsync(),
            await db.DosFolderItems.Where(p => p.IsnFolderItem == 408016).Select(p => p.IsnFolder).SingleAsync()));
        // Ordered by item key: 408011, the clerk's item, moved to 408004, while 408012, the other
        // official's item, stayed in 408003.
        Assert.Equal([408004L, 408003L], folders);
        // The dossier item stays in 408013 because cabinet 408002 has no MyFolder folder.
        Assert.Equal(408013L, dossierFolder);
    }

    /// <summary>
    /// Creates a user under card 0.409. and checks the parameters and read rights the new user
    /// receives.
    /// </summary>
    [Fact]
    public async Task NewUserTakesTheTemplateParametersAndReadsTheCardsOfItsCard()
    {
        // Technical rights by position: 1 users, over every user.
        await database.AddUserAsync(409, Admin, "1");
        await database.SeedAsync(db =>
        {
            // Card 409 with due 0.409.
            Database.Add<IDepartment>(db, p => { p.IsnNode = 409001; p.Due = "0.409."; p.IsNode = 0; p.CardFlag = 1; p.CardName = "Card 409"; p.ClassifName = "Card 409"; p.Deleted = 0; });
            // Card 4090 with due "0.4090.", which begins like "0.409." but is a separate card.
            Database.Add<IDepartment>(db, p => { p.IsnNode = 409004; p.Due = "0.4090."; p.IsNode = 0; p.CardFlag = 1; p.CardName = "Card 4090"; p.ClassifName = "Card 4090"; p.Deleted = 0; });
            // A docgroup below card 409. Both document cards below are in it.
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 409005; p.Due = "0.409.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Orders 409"; p.Shablon = "{2}"; p.AccessMode = 0; });
            // Document 409002 is registered in card 409 and document 409003 in card 4090. Only the
            // first should become readable.
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 409002; p.DueDocgroup = "0.409.1."; p.DocDate = new DateTime(2026, 4, 9); p.IsnCardReg = 409001; p.KindDoc = 3; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 409003; p.DueDocgroup = "0.409.1."; p.DocDate = new DateTime(2026, 4, 9); p.IsnCardReg = 409004; p.KindDoc = 3; });
            // A parameter stored under owner -99, the same owner the system parameters use, with
            // ParmGroup "1". The test expects the new user to receive a copy of it.
            Database.Add<IUserParms>(db, p => { p.IsnUserOwner = -99; p.ParmName = "ROUTINE_409"; p.ParmValue = "template"; p.ParmGroup = "1"; });
        });
        // Users are administered the usual way (not by the security administrators alone).
        await SetSysParmsAsync(("TECH_ADMIN_TYPE", "0"));
        // TECH_ADMIN_TYPE is cleared in the finally block whatever the outcome.
        try
        {
            // User and home card are saved in one mutation as user 409.
            await Database.MutateAsync(database.BehindTheGate, 409, db =>
            {
                // The user row is added with key -10001. The stored key is read back by
                // ClassifName below.
                var user = Database.Add<IUserCl>(db, p => { p.IsnLclassif = -10001; p.ClassifName = "New 409"; p.SurnamePatron = "New 409"; p.Due = "0.409n."; p.DeloRights = "0"; p.AvSystems = "0"; });
                // The card is linked through the UserCl navigation and the same key, and is given
                // the due 0.409. as its home card.
                Database.Add<IUserCard>(db, p => { p.UserCl = user; p.IsnLclassif = -10001; p.Due = "0.409."; p.HomeCard = 1; });
            });
        }
        finally
        {
            // Clears the parameter so later tests see the default user administration.
            await SetSysParmsAsync(("TECH_ADMIN_TYPE", null));
        }

        // The stored key of the new user.
        var key = await ReadAsync(db => db.UserCls.Where(p => p.ClassifName == "New 409").Select(p => p.IsnLclassif).SingleAsync());
        var (parm, read) = await ReadAsync(async db => (
            await db.UserParms.Where(p => p.IsnUserOwner == key && p.ParmName == "ROUTINE_409").Select(p => p.ParmValue).SingleOrDefaultAsync(),
            await db.DocRcReadViews.Where(p => p.IsnLclassif == key).Select(p => p.IsnDoc).ToListAsync()));
        // The template's parameter is the user's own now; the card registered in the user's card is
        // read, the other is not.
        Assert.Equal("template", parm);
        // Only the card registered in card 409 is readable, not the one in card 4090.
        Assert.Equal([409002L], read);
    }

    /// <summary>
    /// Database.MutateAsync with the operation's arguments set first, as the host passes them.
    /// </summary>
    private async Task MutateAsync(long userId, Action<IDataContext> change, Action<MutationContext> arguments)
    {
        // Writes go through BehindTheGate. The scope is disposed when the method returns, so each
        // call starts from a fresh context.
        await using var scope = database.BehindTheGate.CreateAsyncScope();
        // The mutation context is created for the user's key as a string, so the pipeline runs
        // with that user's rights.
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync(userId.ToString());
        // Arguments are attached before the change is made.
        arguments(context);
        // The change is tracked on the context's own Db, which is what the pipeline saves.
        change((IDataContext)context.Db);
        // Exceptions from the pipeline reach the caller, which is what Assert.ThrowsAsync relies
        // on in the refusal tests.
        await scope.ServiceProvider.GetRequiredService<MutationPipeline>().ExecuteAsync(context);
    }

    /// <summary>
    /// Calls the mutation helper as the host does for the user's operation.
    /// </summary>
    private async Task HelperAsync(long userId, Func<MutationHelperService, MiddlewareContextBase, Task> call)
    {
        // A fresh BehindTheGate scope for each call.
        await using var scope = database.BehindTheGate.CreateAsyncScope();
        // Builds the same user context as MutateAsync does, but no pipeline runs here.
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync(userId.ToString());
        // The helper comes from the same scope as the context, so both share that scope's
        // services.
        await call(scope.ServiceProvider.GetRequiredService<MutationHelperService>(), context);
    }

    /// <summary>
    /// Adds the root organization only when missing, because the tests that call it share one
    /// database.
    /// </summary>
    private async Task RootOrganizationAsync()
    {
        // Checks for the root through a separate read scope before seeding.
        if (!await ReadAsync(db => db.OrganizCls.AnyAsync(p => p.IsnNode == 0)))
            await database.SeedAsync(db => Database.Add<IOrganizCl>(db, p => { p.IsnNode = 0; p.Due = "0."; p.Layer = 0; p.IsNode = 0; p.Deleted = 0; p.ClassifName = "Organizations"; }));
    }

    private async Task SetSysParmsAsync(params (string Name, string Value)[] parms)
    {
        // Parameters are written through the fixture's Provider, not through BehindTheGate.
        await using var scope = database.Provider.CreateAsyncScope();
        // The data context used for both the deletes and the adds.
        var db = scope.ServiceProvider.GetRequiredService<IDataContext>();
        foreach (var (name, value) in parms)
        {
            // Deleting first keeps at most one row per name. ExecuteDeleteAsync runs at once,
            // before the adds below are saved.
            await db.UserParms.Where(p => p.IsnUserOwner == -99 && p.ParmName == name).ExecuteDeleteAsync();
            // A null value leaves the parameter deleted.
            if (value != null)
                Database.Add<IUserParms>(db, p => { p.IsnUserOwner = -99; p.ParmName = name; p.ParmValue = value; });
        }
        // One save writes all the adds together.
        await db.SaveChangesAsync();
        // The system parameters cached by the module behind the gate are dropped (as
        // Database.Invalidate does for the other provider).
        database.Invalidate(nameof(IUserParms), -99L);
        // The cache of BehindTheGate's root provider, which differs from the one Invalidate
        // clears.
        var cache = database.BehindTheGate.GetRequiredService<IAppCache>();
        // Each invalidator is asked for the cache key of the -99 parameters. Only those that can
        // provide one remove an entry.
        foreach (var invalidator in database.BehindTheGate.GetServices<ICachingServiceInvalidator<IDataContext>>())
            if (invalidator.TryGetCacheKey(nameof(IUserParms), -99L, out var key))
                cache.Remove(key);
    }

    /// <summary>
    /// Runs a read in a scope of its own and returns its result.
    /// </summary>
    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        // A new scope per read, so results come from the database rather than from entities
        // tracked by an earlier context.
        await using var scope = database.Provider.CreateAsyncScope();
        // The scope is disposed only after the awaited read has finished.
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
