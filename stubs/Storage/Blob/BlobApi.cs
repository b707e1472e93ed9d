// Stand-in for the host platform's blob API (Briraria.Platform.Storage.Blob): reads, writes and
// deletes the contents that a blob address names (files of the file system here), the description
// of a blob (BlobInfo), and the reading and setting of a handle's contents (IHandleStreamAccessor).
using Briraria.Platform.Storage.Blob.BlobUris;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Platform.Storage.Blob;

public interface IBlobApi
{
    Task<Stream> LoadAsync(BlobUri uri, CancellationToken cancellationToken = default);

    Task SaveAsync(BlobUri uri, Stream body, CancellationToken cancellationToken = default);

    Task DeleteAsync(BlobUri uri, CancellationToken cancellationToken = default);
}

public class BlobApi : IBlobApi
{
    public Task<Stream> LoadAsync(BlobUri uri, CancellationToken cancellationToken = default)
        => Task.FromResult<Stream>(File.OpenRead(FsPath(uri)));

    public async Task SaveAsync(BlobUri uri, Stream body, CancellationToken cancellationToken = default)
    {
        await using var file = File.Create(FsPath(uri));
        await body.CopyToAsync(file, cancellationToken);
    }

    public Task DeleteAsync(BlobUri uri, CancellationToken cancellationToken = default)
    {
        var path = FsPath(uri);
        if (File.Exists(path))
            File.Delete(path);
        return Task.CompletedTask;
    }

    private static string FsPath(BlobUri uri)
        => (uri as FileSystemUri)?.Path ?? throw new NotSupportedException($"No blob processor for {uri?.GetType().Name}");
}

/// <summary>
/// A blob: the handle it belongs to and where its contents live.
/// </summary>
public class BlobInfo
{
    public BlobInfo()
    {
    }

    public BlobInfo(Handle handle) => Handle = handle;

    public Handle Handle { get; }

    public BlobUri Uri { get; set; }

    public string FileName { get; set; }

    public string ContentType { get; set; }

    /// <summary>
    /// Whether an upload writes the file before or after the entity's other properties.
    /// </summary>
    public FileToUploadSaveOrder SaveOrder { get; set; }
}

public interface IHandleStreamAccessor
{
    Task<Stream> GetStreamAsync(Handle handle, MiddlewareContextBase context);

    void SetSource(Handle handle, Stream source, MiddlewareContextBase context);

    void SetSource(Handle handle, Handle source, MiddlewareContextBase context);
}

/// <summary>
/// The contents of a handle, read from the bytes it holds.
/// </summary>
public class HandleStreamAccessor : IHandleStreamAccessor
{
    public Task<Stream> GetStreamAsync(Handle handle, MiddlewareContextBase context)
        => Task.FromResult<Stream>(new MemoryStream(handle?.Data ?? [], false));

    public void SetSource(Handle handle, Stream source, MiddlewareContextBase context) => handle.SetSource(source, context);

    public void SetSource(Handle handle, Handle source, MiddlewareContextBase context) => handle.SetSource(source, context);
}
