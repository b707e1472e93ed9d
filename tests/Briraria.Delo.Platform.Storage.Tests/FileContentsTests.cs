using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Blob.BlobApiProcessors;
using Briraria.Delo.Platform.Storage.Services.Blob.BlobUris;
using Briraria.Platform.Storage.Blob.BlobApiProcessors;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Tests;

/// <summary>
/// File contents through the blob APIs: the chunk rows of a file written and read back by the
/// processor that the host's processor factory picks for them.
/// </summary>
[Collection(nameof(Database))]
public class FileContentsTests(Database database)
{
    [Fact]
    public async Task FileContentsAreWrittenInChunksAndReadBackWithACompressedChunk()
    {
        await using var scope = database.BehindTheGate.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<DataContext>();
        await using var transaction = await db.Database.BeginTransactionAsync();
        FileContentsDbUri Uri(long isnRefFile) => new()
        {
            TableName = "file_contents",
            ColumnName = "contents",
            ComprFlagName = "compr_flag",
            OrderNumberName = "ordernum",
            PKColumns = ["isn_ref_file"],
            PKValues = [isnRefFile],
            Connection = db.Database.GetDbConnection(),
            Transaction = transaction.GetDbTransaction(),
        };
        var processor = scope.ServiceProvider.GetRequiredService<BlobApiProcessorFactory>().CreateFor(Uri(331));
        Assert.IsType<BlobApiFileContentsProcessor>(processor);

        // 100 000 bytes: chunks 1 to 4 of 32 000 bytes, the last 4 000, none compressed.
        var contents = Enumerable.Range(0, 100_000).Select(i => (byte)(i * 7 % 251)).ToArray();
        await processor.SaveAsync(Uri(331), new MemoryStream(contents));
        var rows = await ((IDataContext)db).FileContents.Where(p => p.IsnRefFile == 331).OrderBy(p => p.Ordernum)
            .Select(p => new { p.Ordernum, p.Contents.Length, p.ComprFlag }).ToListAsync();
        Assert.Equal([1L, 2L, 3L, 4L], rows.Select(p => p.Ordernum));
        Assert.Equal([32_000, 32_000, 32_000, 4_000], rows.Select(p => p.Length));
        Assert.All(rows, p => Assert.Equal(0L, p.ComprFlag));
        await using (var read = await processor.LoadAsync(Uri(331)))
        {
            using var copy = new MemoryStream();
            await read.CopyToAsync(copy);
            Assert.Equal(contents, copy.ToArray());
        }

        // A file of older rows: a compressed chunk (LZW codes 'A', 'B', 257 = "AB", end) and a
        // plain one read as one stream in their order.
        Database.Add<IFileContents>(db, p => { p.IsnRefFile = 332; p.Ordernum = 2; p.Contents = "C"u8.ToArray(); p.ComprFlag = 0; });
        Database.Add<IFileContents>(db, p => { p.IsnRefFile = 332; p.Ordernum = 1; p.Contents = [65, 0, 66, 0, 1, 1, 0, 1]; p.ComprFlag = 1; });
        await db.SaveChangesAsync();
        await using (var read = await processor.LoadAsync(Uri(332)))
        using (var reader = new StreamReader(read))
        {
            Assert.Equal("ABABC", await reader.ReadToEndAsync());
        }
        await transaction.RollbackAsync();
    }
}
