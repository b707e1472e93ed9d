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
    public async Task CardIsNotRegisteredByAUserWithoutTheRegistrationRightOfTheCard()
    {
        // The user works in his home card 0.171., a department that is a card; he holds no card
        // rights there.
        await database.AddUserAsync(171, "1");
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 171001; p.Due = "0.171."; p.IsNode = 1; p.CardFlag = 1; p.CardName = "Card 171"; p.ClassifName = "Card 171"; p.Deleted = 0; });
            Database.Add<IDocgroupCl>(db, p => { p.IsnNode = 171002; p.Due = "0.171.1."; p.IsNode = 1; p.RcType = 3; p.ClassifName = "Orders 171"; p.Shablon = "{2}"; });
        });

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 171, db =>
            Database.Add<IDocRc>(db, p => { p.IsnDoc = -10001; p.DueDocgroup = "0.171.1."; p.DocDate = DateTime.Today; p.Specimen = "1"; })));
        Assert.Equal("NO_RIGHT", refused.GetCode());

        await using var scope = database.Provider.CreateAsyncScope();
        Assert.False(await scope.ServiceProvider.GetRequiredService<IDataContext>().DocRcs.AnyAsync(p => p.DueDocgroup == "0.171.1."));
    }
}
