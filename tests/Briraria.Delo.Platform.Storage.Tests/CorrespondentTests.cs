/*
 * Covers correspondent and addressee rows saved through the gated mutation pipeline. A sender
 * added to a card is refused for a user who only reads the card. For the card's editor, the sender
 * gets a saved key, the next order number and the due of its contact's organization.
 * SeedProjectAsync builds a project whose executor may add an inner addressee and whose second
 * user, a reader, is refused with OTHER_66.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// A card's correspondents and a project's addressees saved through the mutation pipeline behind
/// the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class CorrespondentTests(Database database)
{
    /// <summary>The absolute rights with ExecProject (position 32) only.</summary>
    private static readonly string ExecProjectRights = new string('0', 31) + "1";

    [Fact]
    public async Task CorrespondentOfACardIsAddedByAnEditorOfTheCardWithTheContactsOrganization()
    {
        // User 1151 reads the card and may edit (3) cards of its docgroup; user 1152 only reads it.
        await database.AddUserAsync(1151, "0");
        await database.AddUserAsync(1152, "0");
        await database.SeedAsync(db =>
        {
            // Funclist "001" has its third position set, matching FuncNum 3 in the docgroup row
            // that only user 1151 gets.
            db.UserCards.Single(p => p.IsnLclassif == 1151).Funclist = "001";
            Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 1151; p.DueCard = "0.1151."; p.FuncNum = 3; p.Due = "0.1151.1."; p.Allowed = 1; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 115101; p.Due = "0.1151.1."; p.IsNode = 1; p.RcType = 1; p.ClassifName = "Letters 1151"; });
            Database.Add<IOrganizCl>(db, p => { p.IsnNode = 115102; p.Due = "0.115102."; p.Layer = 1; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Sender 1151"; });
            Database.Add<IContact>(db, p => { p.IsnContact = 115103; p.IsnOrganiz = 115102; p.Ordernum = 1; p.Surname = "Clerk 1151"; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 115104; p.KindDoc = 1; p.DueDocgroup = "0.1151.1."; p.FreeNum = "1151/1"; p.DocDate = new DateTime(2026, 12, 1); });
            // The card already has one sender at Ordernum 1 with its organization's due filled in.
            Database.Add<IRefCorresp>(db, p => { p.IsnRefCorresp = 115105; p.IsnDocInp = 115104; p.CorrespKind = CorrespKind.Output; p.IsnContact = 115103; p.DueOrganiz = "0.115102."; p.Ordernum = 1; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 1151; p.IsnDoc = 115104; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 1152; p.IsnDoc = 115104; });
        });
        // A second sender given by its contact only, as the card helper adds one.
        void Add(IDataContext db) => Database.Add<IRefCorresp>(db, p =>
        {
            // Ordernum and DueOrganiz are left unset, and the assertions show that the save fills
            // them.
            p.IsnRefCorresp = -10001; p.IsnDocInp = 115104; p.CorrespKind = CorrespKind.Output; p.IsnContact = 115103; p.CorrespNum = "S-2";
        });

        // User 1152 has the read view row but no card rights, so the same change is refused with
        // NO_RIGHT.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 1152, Add));
        Assert.Equal("NO_RIGHT", refused.GetCode());

        await Database.MutateAsync(database.BehindTheGate, 1151, Add);

        await using var scope = database.Provider.CreateAsyncScope();
        var added = await scope.ServiceProvider.GetRequiredService<IDataContext>().RefCorresps
            .SingleAsync(p => p.IsnDocInp == 115104 && p.CorrespNum == "S-2");
        // The key -10001 is replaced by a positive one on save.
        Assert.True(added.IsnRefCorresp > 0);
        // It follows the card's first sender and is of the contact's organization.
        Assert.Equal((2L, "0.115102."), (added.Ordernum, added.DueOrganiz));
    }

    /// <summary>
    /// A project of which the user of the given id is the executor allowed to work with it, and
    /// the user id + 1 only a reader; the change adds an inner addressee to it. The keys are based
    /// on id * 100.
    /// </summary>
    private async Task<Action<IDataContext>> SeedProjectAsync(long id)
    {
        var b = id * 100;
        // Here the rights string goes in AddUserAsync's second argument, the place where other
        // files pass Admin or "0".
        await database.AddUserAsync(id, ExecProjectRights);
        await database.AddUserAsync(id + 1, ExecProjectRights);
        await database.SeedAsync(db =>
        {
            // The user's department due equals the executor row's DuePerson below, which ties the
            // user to that executor entry.
            db.UserCls.Single(p => p.IsnLclassif == id).DueDep = $"0.{id}.1.";
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = b + 1; p.Due = $"0.{id}."; p.IsNode = 1; p.RcType = 3; p.ClassifName = $"Projects {id}"; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = b + 2; p.Due = $"0.{id}.1."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = $"Executor {id}"; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = b + 3; p.Due = $"0.{id}.2."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = $"Addressee {id}"; });
            Database.Add<IPrjRc>(db, p =>
            {
                p.IsnPrj = b + 4; p.CurrentFlag = 1; p.DueDocgroup = $"0.{id}."; p.PrjStage = 1; p.IsnPrjStage = 1;
                p.PrjDate = new DateTime(2026, 12, 1); p.FreeNum = $"P-{id}";
            });
            // Only the executor row has CanWorkWithPrj set; user id + 1 is linked to the project
            // solely by its read view row.
            Database.Add<IPrjExec>(db, p => { p.IsnPrjExec = b + 5; p.IsnPrj = b + 4; p.DuePerson = $"0.{id}.1."; p.IsExec = 1; p.Ordernum = 1; p.CanWorkWithPrj = 1; });
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = id; p.IsnPrj = b + 4; });
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = id + 1; p.IsnPrj = b + 4; });
        });
        // Worked keys: for id 1153, b is 115300 and the project is 115304, the key the refused
        // test looks for.
        return db => Database.Add<IPrjRefSend>(db, p => { p.IsnPrjRefSend = -10001; p.IsnRefDoc = b + 4; p.DueDep = $"0.{id}.2."; });
    }

    [Fact]
    public async Task AddresseeOfAProjectNeedsTheRightToWorkWithIt()
    {
        var add = await SeedProjectAsync(1153);

        // User 1154 is only a reader of project 115304, so the addressee is refused with OTHER_66
        // and none is stored.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 1154, add));
        Assert.Equal("OTHER_66", refused.GetCode());

        await using var scope = database.Provider.CreateAsyncScope();
        Assert.False(await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjRefSends.AnyAsync(p => p.IsnRefDoc == 115304));
    }

    [Fact]
    public async Task AddresseeOfAProjectIsAddedByItsExecutor()
    {
        var add = await SeedProjectAsync(1155);

        // User 1155 is the executor of project 115504 and may add the addressee.
        await Database.MutateAsync(database.BehindTheGate, 1155, add);

        await using var scope = database.Provider.CreateAsyncScope();
        var send = await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjRefSends.SingleAsync(p => p.IsnRefDoc == 115504);
        Assert.True(send.IsnPrjRefSend > 0);
        // As the first addressee it gets Ordernum 1, and a positive key in place of -10001.
        Assert.Equal(("0.1155.2.", 1L), (send.DueDep, send.Ordernum));
    }
}
