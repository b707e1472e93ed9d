using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Registration cards saved through the mutation pipeline behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class CardTests(Database database)
{
    [Fact]
    public async Task CardIsRegisteredWithItsOrderNumberAndDocgroupDefaultsByAUserWithTheCardRightOnly()
    {
        // Both users work in the card 0.172.; only 172 holds RegDoc (the first card function)
        // there for the docgroup 0.172.1., which numbers its cards by the order number alone.
        await database.AddUserAsync(171, "1");
        await database.AddUserAsync(172, "1");
        await database.SeedAsync(db =>
        {
            var card171 = db.UserCards.Single(p => p.IsnLclassif == 171);
            db.SetDeletedState(card171);
            Database.Add<IUserCard>(db, p => { p.IsnLclassif = 171; p.Due = "0.172."; p.HomeCard = 1; });
            db.UserCards.Single(p => p.IsnLclassif == 172).Funclist = "1";
            Database.Add<IUserCardDocgroup>(db, p => { p.IsnLclassif = 172; p.DueCard = "0.172."; p.FuncNum = 1; p.Due = "0.172.1."; p.Allowed = 1; });
            Database.Add<IDepartment>(db, p => { p.IsnNode = 172001; p.Due = "0.172."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 172"; p.ClassifName = "Card 172"; p.Deleted = 0; });
            Database.Add<ISecurityCl>(db, p => { p.Securlevel = 172; p.Weight = 172; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 172002; p.Due = "0.172.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Orders 172"; p.Shablon = "{2}"; p.DocnumberFlag = 1; p.AccessMode = 0; });
        });
        void Register(IDataContext db) => Database.Add<IDocRc>(db, p => { p.IsnDoc = -10001; p.DueDocgroup = "0.172.1."; p.DocDate = DateTime.Today; p.Specimen = "1"; p.Securlevel = 172; p.Annotat = "Order"; });

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 171, Register));
        Assert.Equal("NO_RIGHT", refused.GetCode());

        await Database.MutateAsync(database.BehindTheGate, 172, Register);
        await Database.MutateAsync(database.BehindTheGate, 172, Register);

        await using var scope = database.Provider.CreateAsyncScope();
        var cards = await scope.ServiceProvider.GetRequiredService<IDataContext>().DocRcs
            .Where(p => p.DueDocgroup == "0.172.1.").OrderBy(p => p.OrderNum).ToListAsync();
        // Numbered in turn; the kind and the access mode come from the docgroup, the year from the
        // date, the registering card from the current one, the number from the template.
        Assert.Equal(new long?[] { 1, 2 }, cards.Select(p => p.OrderNum));
        Assert.All(cards, p =>
        {
            Assert.Equal(3, p.KindDoc);
            Assert.Equal(0, p.AccessMode);
            Assert.Equal(DateTime.Today.Year, p.DocYear);
            Assert.Equal(172001, p.IsnCardReg);
            Assert.Equal(p.OrderNum.ToString(), p.FreeNum);
        });
    }
}
