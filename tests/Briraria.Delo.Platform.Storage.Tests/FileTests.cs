/*
 * Tests file-related rules behind the licence gate. Adding a buffer folder is refused without the
 * buffer technical right, and with that right the folder takes its key from the seq_buf sequence.
 * Deleting a signature without a way to check its certificate is refused, and the signature row
 * stays. ReadAsync checks the results in a fresh scope outside the gate.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// Files and what holds them behind the licence gate: buffer folders.
/// </summary>
[Collection(nameof(Database))]
public class FileTests(Database database)
{
    private const string Admin = "1";

    // Technical rights by position: 35 buffer folders.
    private static readonly string BufferRights = new string('0', 34) + "1";

    [Fact]
    public async Task BufferFolderIsAddedWithAKeyOfTheBufferSequenceOnlyWithTheBufferRight()
    {
        // BufferRights is 34 zeros and then a one, which sets position 35. User 202 is given no
        // technical rights string.
        await database.AddUserAsync(201, Admin, BufferRights);
        await database.AddUserAsync(202, Admin);
        void AddFolder(IDataContext db) => Database.Add<IBufFolder>(db, p => { p.Name = "Inbox 201"; p.KindFolder = 1; });

        // A missing right is reported as a BusinessLogicException with the code NO_RIGHT.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 202, AddFolder));
        Assert.Equal("NO_RIGHT", refused.GetCode());
        // The refused change must leave no folder row behind.
        Assert.False(await ReadAsync(db => db.BufFolders.AnyAsync(p => p.Name == "Inbox 201")));

        await Database.MutateAsync(database.BehindTheGate, 201, AddFolder);
        var key = await ReadAsync(db => db.BufFolders.Where(p => p.Name == "Inbox 201").Select(p => p.IsnFolder).SingleAsync());
        // The stored key must equal the last_value of seq_buf, which holds only if this insert was
        // the last one to draw from that sequence.
        Assert.Equal(await ReadAsync(db => db.Database.SqlQueryRaw<long>("select last_value as \"Value\" from seq_buf").SingleAsync()), key);
    }

    [Fact]
    public async Task SignatureOfAnotherIsRemovedOnlyWithItsCertificateChecked()
    {
        await database.AddUserAsync(203, "0");
        await database.SeedAsync(db =>
        {
            // The seed is a file of type RefFileTempRc under document 20300, with one signature
            // row that names certificate C-1.
            Database.Add<IRefFile>(db, p => { p.IsnRefFile = 20301; p.IsnRefDoc = 20300; p.RefFileType = Constants.RefFileType.RefFileTempRc; });
            Database.Add<IRefFileEds>(db, p => { p.IsnRefFileEds = 20311; p.IsnRefFile = 20301; p.IdCertificate = "C-1"; });
        });

        // Not the administrator, and no signature given to check the certificate against.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Database.MutateAsync(database.BehindTheGate, 203,
            db => db.SetDeletedState(db.RefFileEds.Single(p => p.IsnRefFileEds == 20311))));
        // The refusal code says the certificate could not be checked, and the signature row must
        // still exist afterward.
        Assert.Equal("EDS_CERT_UNABLE_TO_CHECK", refused.GetCode());
        Assert.True(await ReadAsync(db => db.RefFileEds.AnyAsync(p => p.IsnRefFileEds == 20311)));
    }

    private async Task<T> ReadAsync<T>(Func<IDataContext, Task<T>> read)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<IDataContext>());
    }
}
