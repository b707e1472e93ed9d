/*
 * Tests two rules for card rows saved through the gated mutation pipeline. An acquaintance
 * addressed to another department is refused with NO_RIGHT for a user who only reads the card.
 * Executor, signer and author rows added without a kind take the KindDoc of the card they belong
 * to.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Rows of a registration card saved through the mutation pipeline behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class CardRowTests(Database database)
{
    [Fact]
    public async Task AcquaintanceOfAnotherDepartmentNeedsTheCardRight()
    {
        // The user reads the card (its read view lists it) but holds no card rights.
        await database.AddUserAsync(181, "0");
        // The card's docgroup and the addressee department lie in separate due branches, and the
        // only link between user 181 and the card is the read view row.
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 18102; p.Due = "0.18102."; p.IsNode = 1; p.ClassifName = "Other department"; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 18103; p.Due = "0.18103."; p.ClassifName = "Docgroup 18103"; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 18101; p.KindDoc = 1; p.DueDocgroup = "0.18103."; });
            Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 181; p.IsnDoc = 18101; });
        });

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 181,
            db => Database.Add<IAcquaintance>(db, p => { p.IsnAcquaintance = -10001; p.IsnDoc = 18101; p.KindDoc = 1; p.DueAdresat = "0.18102."; })));

        Assert.Equal("NO_RIGHT", refused.GetCode());
        await using var scope = database.Provider.CreateAsyncScope();
        // No acquaintance for card 18101 may remain, so the refused row was not saved even in
        // part.
        Assert.False(await scope.ServiceProvider.GetRequiredService<IDataContext>().AsQueryable<IAcquaintance>().AnyAsync(p => p.IsnDoc == 18101));
    }

    [Fact]
    public async Task ExecutorSignerAndAuthorAreAddedToCardsWithTheCardsKind()
    {
        // The user reads both cards and holds the edit right (3) for their docgroup in his home card.
        await database.AddUserAsync(5001, "0");
        await database.SeedAsync(db =>
        {
            // The card row AddUserAsync made for 5001 gets Funclist "001", whose third position
            // matches FuncNum 3 in the docgroup row below.
            db.UserCards.Single(p => p.IsnLclassif == 5001).Funclist = "001";
            // The card right is bound to due "0.5001.1.", the docgroup that both cards are in.
            Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 5001; p.DueCard = "0.5001."; p.FuncNum = 3; p.Due = "0.5001.1."; p.Allowed = 1; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 5000001; p.Due = "0.5001.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Docgroup 5001"; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 5000002; p.Due = "0.5001.2."; p.IsNode = 1; p.ClassifName = "Person 5001"; p.Deleted = 0; });
            // The two cards have different kinds, 3 and 1, so each added row's kind shows which
            // card it took it from.
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 5000003; p.KindDoc = 3; p.DueDocgroup = "0.5001.1."; });
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 5000004; p.KindDoc = 1; p.DueDocgroup = "0.5001.1."; });
            foreach (var doc in new long[] { 5000003, 5000004 })
                Database.Add<IDocRcReadView>(db, p => { p.IsnLclassif = 5001; p.IsnDoc = doc; });
        });

        // None of the three rows sets KindDoc; the assertions below require it to be filled after
        // the save.
        await Database.MutateAsync(database.BehindTheGate, 5001, db =>
        {
            Database.Add<IDocExe>(db, p => { p.IsnDocExe = -10001; p.IsnDoc = 5000003; p.DuePerson = "0.5001.2."; });
            Database.Add<IDocSign>(db, p => { p.IsnDocSign = -10002; p.IsnDoc = 5000003; p.DuePerson = "0.5001.2."; });
            Database.Add<IDocWho>(db, p => { p.IsnDocWho = -10003; p.IsnDoc = 5000004; p.DuePerson = "0.5001.2."; });
        });

        await using var scope = database.Provider.CreateAsyncScope();
        var read = scope.ServiceProvider.GetRequiredService<IDataContext>();
        // The executor and signer of card 5000003 get 3, and the author of card 5000004 gets 1.
        Assert.Equal(3L, (await read.AsQueryable<IDocExe>().SingleAsync(p => p.IsnDoc == 5000003)).KindDoc);
        Assert.Equal(3L, (await read.AsQueryable<IDocSign>().SingleAsync(p => p.IsnDoc == 5000003)).KindDoc);
        Assert.Equal(1L, (await read.AsQueryable<IDocWho>().SingleAsync(p => p.IsnDoc == 5000004)).KindDoc);
    }
}
