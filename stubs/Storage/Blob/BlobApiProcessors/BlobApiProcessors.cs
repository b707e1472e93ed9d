// Stand-in for the host platform's blob processors (Briraria.Platform.Storage.Blob.BlobApiProcessors):
// the processor that reads, writes and deletes the contents of one kind of blob address, and the
// factory that picks it for an address (a module replaces the factory to add kinds of its own).
using Briraria.Platform.Storage.Blob.BlobApiProcessors.DbProcessors;
using Briraria.Platform.Storage.Blob.BlobUris;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.Storage.Blob.BlobApiProcessors;

public abstract class BlobApiProcessor
{
    public abstract Task<Stream> LoadAsync(BlobUri uri, CancellationToken cancellationToken = default);

    public abstract Task SaveAsync(BlobUri uri, Stream body, CancellationToken cancellationToken = default);

    public abstract Task DeleteAsync(BlobUri uri, CancellationToken cancellationToken = default);
}

/// <summary>
/// Contents kept as files of the file system.
/// </summary>
public class FileSystemBlobApiProcessor : BlobApiProcessor
{
    public override Task<Stream> LoadAsync(BlobUri uri, CancellationToken cancellationToken = default)
        => Task.FromResult<Stream>(File.OpenRead(((FileSystemUri)uri).Path));

    public override async Task SaveAsync(BlobUri uri, Stream body, CancellationToken cancellationToken = default)
    {
        await using var file = File.Create(((FileSystemUri)uri).Path);
        await body.CopyToAsync(file, cancellationToken);
    }

    public override Task DeleteAsync(BlobUri uri, CancellationToken cancellationToken = default)
    {
        var path = ((FileSystemUri)uri).Path;
        if (File.Exists(path))
            File.Delete(path);
        return Task.CompletedTask;
    }
}

/// <summary>
/// The processor of an address: files for FileSystemUri, a table column for DbUri.
/// </summary>
public class BlobApiProcessorFactory(IServiceProvider serviceProvider)
{
    public virtual BlobApiProcessor CreateFor(BlobUri uri) => uri switch
    {
        FileSystemUri => new FileSystemBlobApiProcessor(),
        DbUri => ActivatorUtilities.CreateInstance<BlobApiDbProcessor>(serviceProvider),
        _ => throw new NotSupportedException($"No blob processor for {uri?.GetType().Name}"),
    };
}
