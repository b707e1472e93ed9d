/*
 * Runs one operation twice: it adds a new dossier status and lets go of a file's contents. The
 * first run goes through database.Provider, which throws LicenseException, and the second through
 * database.BehindTheGate, which saves it. The file must survive the first run and be deleted,
 * along with its cleaner record, only after the second. A second test reads signature data through
 * the blob API and needs a token from BlobApiJsonWebToken.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Blob;
using Briraria.Delo.Platform.Storage.Services.Blob.BusinessBlobApis;
using Briraria.Platform.Licensing.Models;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.BlobApiProcessors;
using Briraria.Platform.Storage.Blob.BlobUris;
using Briraria.Platform.Storage.Blob.Web.Services;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// File contents: what an operation lets go of is removed only once the whole operation has been
/// saved.
/// </summary>
[Collection(nameof(Database))]
public class BlobTests(Database database)
{
    private const string Admin = "1";

    // Technical rights by position: 5 regions, 60 dossier statuses.
    private static readonly string ClassifierRights = "00001" + new string('0', 54) + "1";

    [Fact]
    public async Task ContentsLetGoAreRemovedOnlyAfterTheOperationIsSaved()
    {
        // User 281 gets ClassifierRights, a 60-character string with only positions 5 and 60 set.
        await database.AddUserAsync(281, Admin, ClassifierRights);

        // refused at the licence gate: the contents and their record stay, the operation's change is not saved
        var refused = Path.GetTempFileName();
        await Assert.ThrowsAsync<LicenseException>(() => LetGoAndSaveAsync(database.Provider, 281001, refused, "Blob refused"));
        Assert.True(File.Exists(refused));
        // The count reads the database, so the cleaner's listing of 281001 is stored even though
        // the operation's own change is not.
        Assert.Equal(1, await CountRecordsAsync(281001));
        await using (var scope = database.Provider.CreateAsyncScope())
        {
            Assert.False(await scope.ServiceProvider.GetRequiredService<IDataContext>().AsQueryable<IDosStatusCl>().AnyAsync(p => p.ClassifName == "Blob refused"));
        }

        // saved: the contents are deleted and their record removed
        var saved = Path.GetTempFileName();
        await LetGoAndSaveAsync(database.BehindTheGate, 281002, saved, "Blob saved");
        Assert.False(File.Exists(saved));
        Assert.Equal(0, await CountRecordsAsync(281002));
        // Nothing under test removes the refused file, so the test deletes it itself.
        File.Delete(refused);
    }

    /// <summary>
    /// In one operation of user 281: a new dossier status is added, the contents of a file at path
    /// are let go of (as when a file's contents are replaced), then the change is saved through the
    /// mutation pipeline.
    /// </summary>
    private static async Task LetGoAndSaveAsync(IServiceProvider provider, long isnRefFile, string path, string name)
    {
        await using var scope = provider.CreateAsyncScope();
        // The cleaner and the pipeline both get this one context, so they act on the same
        // operation.
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("281");
        // Both runs reuse key -10001, and their rows are told apart only by ClassifName, which is
        // what the refused run's check queries.
        Database.Add<IDosStatusCl>((IDataContext)context.Db, p => { p.IsnLclassif = -10001; p.ClassifName = name; p.ClearCabinet = 0; });
        await scope.ServiceProvider.GetRequiredService<BlobApiCleaner>()
            .AddToListOrRemoveAsync(new BlobInfo { Uri = new FileSystemUri(path) }, isnRefFile, context);
        // Only this save may delete the file; a throw here, as at the licence gate, leaves it on
        // disk.
        await scope.ServiceProvider.GetRequiredService<MutationPipeline>().ExecuteAsync(context);
    }

    [Fact]
    public async Task SignaturesDataIsReadWithABlobTokenWithoutAReadOfItsFile()
    {
        await database.AddUserAsync(5503, "0");
        await database.SeedAsync(db =>
        {
            Database.Add<IRefFile>(db, p => { p.IsnRefFile = 5500301; p.IsnRefDoc = 5500300; p.RefFileType = Constants.RefFileType.RefFileTempRc; });
            // The handle's four bytes are the signature data that the last assertion expects back.
            Database.Add<IRefFileEds>(db, p => { p.IsnRefFileEds = 5500311; p.IsnRefFile = 5500301; p.EdsData = new Handle([5, 5, 0, 3]); });
        });
        await using var scope = database.Provider.CreateAsyncScope();
        var context = await scope.ServiceProvider.GetRequiredService<IMiddlewareContextFactory>().CreateMutationContextAsync("5503");
        scope.ServiceProvider.GetRequiredService<DataContextHelperService>().Init(context);
        var blobApi = scope.ServiceProvider.GetServices<BaseBusinessBlobApi>().OfType<RefFileEdsBusinessBlobApi>().Single();
        // Requests differ only by token, and each one names the EdsData column of row 5500311 by
        // its primary key.
        BlobLoadClientHandle Request(string token) => new() { InterfaceName = nameof(IRefFileEds), Path = nameof(IRefFileEds.EdsData), PKValues = [5500311L], JsonWebToken = token };

        // A null token is refused with code OTHER_4 before any data is returned.
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => blobApi.GetBlobInfoAsync(Request(null), context));
        Assert.Equal("OTHER_4", refused.GetCode());

        var info = await blobApi.GetBlobInfoAsync(Request(scope.ServiceProvider.GetRequiredService<BlobApiJsonWebToken>().CreateToken()), context);
        // The processor is chosen by the URI the blob API returned, and its stream is copied out
        // so the bytes can be compared.
        await using var data = await scope.ServiceProvider.GetRequiredService<BlobApiProcessorFactory>().CreateFor(info.Uri).LoadAsync(info.Uri);
        using var read = new MemoryStream();
        await data.CopyToAsync(read);
        Assert.Equal([5, 5, 0, 3], read.ToArray());
    }

    private async Task<int> CountRecordsAsync(long isnRefFile)
    {
        await using var scope = database.Provider.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<IDataContext>();
        // A record is a CustomStorages row whose Ordernum holds the ref file key and whose ValueId
        // is the cleaner's marker, so other rows are not counted.
        return await db.CustomStorages.CountAsync(p => p.Ordernum == isnRefFile && p.ValueId == "BlobApiCleaner_RefFile_ForDelete");
    }
}
