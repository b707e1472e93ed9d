using System.Security.Claims;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Dossiers saved through the mutation pipeline behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class DossierTests(Database database)
{
    // Absolute rights by position: 13 add dossiers.
    private static readonly string AddDossier = new string('0', 12) + "1";

    [Fact]
    public async Task NewDossierIsNumberedAndOwnedByItsDepartment()
    {
        await database.AddUserAsync(131, AddDossier);
        await database.AddUserAsync(132, "1");
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 131001; p.Due = "0.D131."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Archive"; p.DepartmentIndex = "AR"; p.NumcreationFlag = 1; });
            // The right to add dossiers holds for that department.
            Database.Add<IUserDep>(db, p => { p.IsnLclassif = 131; p.FuncNum = 13; p.Due = "0.D131."; p.Deep = 0; p.Allowed = 1; });
            // The protocol's names of a new dossier and of its new access entry.
            Database.Add<IProtName>(db, p => { p.TableId = "DOS"; p.OperId = "I"; p.SuboperId = "I"; });
            Database.Add<IProtName>(db, p => { p.TableId = "DOS"; p.OperId = "U"; p.SuboperId = "I"; });
        });
        var date = new DateTime(2024, 3, 5);
        void AddDossierOf(IDataContext db) => Database.Add<IDossier>(db, p => { p.IsnDossier = -10001; p.DueOwner = "0.D131."; p.DossierDate = date; p.Title = "Contracts"; });

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 132, AddDossierOf));
        await Database.MutateAsync(database.BehindTheGate, 131, AddDossierOf);

        Assert.Equal("NO_RIGHT", refused.GetCode());
        var dossier = await ReadAsync(db => db.Dossiers.AsNoTracking().SingleAsync(p => p.DueOwner == "0.D131."));
        var acls = await ReadAsync(db => db.DosAcls.AsNoTracking().Where(p => p.IsnDossier == dossier.IsnDossier).ToListAsync());
        // The first dossier of the department's numbering gets number 1, and its number is made of
        // the department's index, the number and the date.
        Assert.Equal((1L, $"AR-1-{date:d}", $"AR-1-{date:d}".ToUpper()), (dossier.OrderNum, dossier.FreeNum, dossier.FreeNumSearch));
        var owner = Assert.Single(acls);
        Assert.Equal(("0.D131.", 1L, "ULA", 0L), (owner.DueDep, owner.OwnerFlag, owner.Rights, owner.FolderFlag));
    }

    [Fact]
    public async Task GivenNumberReservedForAnotherYearIsRefused()
    {
        await database.AddUserAsync(1447, AddDossier);
        await database.SeedAsync(db =>
        {
            Database.Add<IDepartment>(db, p => { p.IsnNode = 144701; p.Due = "0.D1447."; p.IsNode = 1; p.Deleted = 0; p.ClassifName = "Archive 1447"; p.DepartmentIndex = "AR"; p.NumcreationFlag = 1; });
            Database.Add<IUserDep>(db, p => { p.IsnLclassif = 1447; p.FuncNum = 13; p.Due = "0.D1447."; p.Deep = 0; p.Allowed = 1; });
            // The session S1447 holds number 5 of the department's numbering for 2025 only.
            Database.Add<IDosNumcreation>(db, p => { p.BaseId = "144701"; p.YearNumber = 2025; p.CurrentNumber = 5; p.UserId = "S1447"; });
        });

        // The host's operation carries the session of the user.
        await using var scope = database.BehindTheGate.CreateAsyncScope();
        var created = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("1447");
        var context = new MutationContext(new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Sid, "S1447")], "test")), created.UserData, created.Db, default);
        Database.Add<IDossier>((IDataContext)context.Db, p => { p.IsnDossier = -10001; p.DueOwner = "0.D1447."; p.DossierDate = new DateTime(2026, 3, 5); p.OrderNum = 5; p.Title = "Contracts 1447"; });

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => scope.ServiceProvider.GetRequiredService<MutationPipeline>().ExecuteAsync(context));

        Assert.Equal("NUMCREATION_NOT_RESERVED", refused.GetCode());
    }

    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
