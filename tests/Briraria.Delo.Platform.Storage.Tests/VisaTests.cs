/*
 * Saves numbering and visa rows through the mutation pipeline behind the gate. Each refusal is
 * checked both for its business-rule code and for having stored nothing. Stored state is read back
 * from a fresh Provider scope.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Visas and signatures of projects and the numbering rows, saved through the mutation pipeline
/// behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class VisaTests(Database database)
{
    // Technical rights by position: 9 docgroups.
    private static readonly string DocgroupRights = "000000001";

    [Fact]
    public async Task FreeNumberSetByAnAdministratorMustNotBeHeldByACard()
    {
        await database.AddUserAsync(241, "1", DocgroupRights);
        await database.SeedAsync(db =>
        {
            // the docgroups right reaches every docgroup
            Database.Add<IUserTech>(db, p => { p.IsnLclassif = 241; p.FuncNum = 9; p.Due = "0."; p.Allowed = 1; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 241001; p.Due = "0.241."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Orders 241"; p.Shablon = "{2}"; p.DocnumberFlag = 1; p.AccessMode = 0; });
            // The card holds number 5 of 2026 in docgroup 0.241., which is 241001; a free number
            // is checked against it.
            Database.Add<IDocRc>(db, p => { p.IsnDoc = 241002; p.DueDocgroup = "0.241."; p.DocDate = new DateTime(2026, 3, 1); p.DocYear = 2026; p.OrderNum = 5; });
        });
        // Builds the same mutation for any number: a free-number row of docgroup 241001 for 2026,
        // with IsnNumBase -1 in both calls.
        Action<IDataContext> Free(long number) => db => Database.Add<INumcreation>(db, p => { p.IsnDocgroup = 241001; p.YearNumber = 2026; p.CurrentNumber = number; p.IsnNumBase = -1; });

        // The number 5 is the card's: giving it out again would number two cards alike.
        var used = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 241, Free(5)));
        Assert.Equal("NUMCREATION_NUMBER_USED", used.GetCode());

        // The number 7 is held by no card, so this row is stored.
        await Database.MutateAsync(database.BehindTheGate, 241, Free(7));

        await using var scope = database.Provider.CreateAsyncScope();
        var numbers = await scope.ServiceProvider.GetRequiredService<IDataContext>().Numcreations
            .Where(p => p.IsnDocgroup == 241001).Select(p => p.CurrentNumber).ToListAsync();
        // Only 7 is present, so the refused 5 left no row.
        Assert.Equal([7L], numbers);
    }

    [Fact]
    public async Task VisaOfAProjectNeedsTheRightToManageEndorsement()
    {
        // User 243 is added with "0", not the "1" of the administrator tests.
        await database.AddUserAsync(243, "0");
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 243001; p.Due = "0.243.1."; p.IsNode = 1; p.ClassifName = "Viser 243"; p.Deleted = 0; });
            Database.Add<IPrjRc>(db, p => { p.IsnPrj = 24301; p.CurrentFlag = 1; p.DueDocgroup = "0.243."; p.PrjStage = 1; });
            // The read-view row makes user 243 a reader of the project.
            Database.Add<IPrjRcReadView>(db, p => { p.IsnLclassif = 243; p.IsnPrj = 24301; });
        });

        // A reader of the project who is not its executor managing the endorsement is refused.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 243,
            db => Database.Add<IPrjVisaSign>(db, p => { p.IsnPrjVisaSign = -10001; p.IsnPrj = 24301; p.Kind = VisaSignKind.Visa; p.DuePerson = "0.243.1."; })));
        // The refusal carries the code TASK_0, and the read below confirms no visa was added.
        Assert.Equal("TASK_0", refused.GetCode());

        await using var scope = database.Provider.CreateAsyncScope();
        Assert.False(await scope.ServiceProvider.GetRequiredService<IDataContext>().PrjVisaSigns.AnyAsync(p => p.IsnPrj == 24301));
    }
}
