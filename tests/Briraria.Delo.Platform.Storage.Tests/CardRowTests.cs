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
        Assert.False(await scope.ServiceProvider.GetRequiredService<IDataContext>().AsQueryable<IAcquaintance>().AnyAsync(p => p.IsnDoc == 18101));
    }
}
