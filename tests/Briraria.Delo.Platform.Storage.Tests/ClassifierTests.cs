/*
 * Checks that a certificate authority category is refused when another one in the same EDS
 * category already has its serial and subject, and that the refused row is not stored.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// The logics of the classifiers, behind the licence gate.
/// </summary>
[Collection(nameof(Database))]
public class ClassifierTests(Database database)
{
    private const string Admin = "1";

    // Technical rights by position: 22 certificate management.
    private static readonly string CertificateRights = new string('0', 21) + "1";

    [Fact]
    public async Task CaCategoryWithTheSerialAndSubjectOfAnotherInItsSubsystemIsRefused()
    {
        // User 101 is an administrator whose rights string has 22 characters with only the last
        // one set.
        await database.AddUserAsync(101, Admin, CertificateRights);
        await database.SeedAsync(db => Database.Add<ICaCategory>(db, p =>
        {
            p.IsnCaCategory = 1010; p.IsnEdsCategory = 7; p.CaSerial = "0A:1B:2C"; p.CaSubject = "CN=Test CA";
        }));

        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 101,
            db => Database.Add<ICaCategory>(db, p =>
            {
                p.IsnCaCategory = -10001; p.IsnEdsCategory = 7; p.CaSerial = "0A:1B:2C"; p.CaSubject = "CN=Test CA";
            })));

        // The refusal is checked by its message here, not by a code as in the other tests.
        Assert.Equal("Ca category double", refused.Message);
        // Afterwards only the seeded key 1010 carries the serial.
        Assert.Equal([1010L], await ReadAsync(db => db.CaCategories.Where(p => p.CaSerial == "0A:1B:2C")
            .Select(p => p.IsnCaCategory!.Value).ToListAsync()));
    }

    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
