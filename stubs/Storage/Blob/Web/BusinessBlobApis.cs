// Stand-in for the host platform's business blob APIs (Briraria.Platform.Storage.Blob.Web.Services):
// the base of a module's service that tells the host's blob web API where the contents of an
// entity's blob column live and who may read them, the client's request of a blob, and the mapping
// of file names to MIME types.
using Briraria.Platform.Storage.Middleware;
using Microsoft.AspNetCore.StaticFiles;

namespace Briraria.Platform.Storage.Blob.Web.Services;

/// <summary>
/// A module's blob service for one entity column: whether it serves a column (by interface name
/// and property path), whether an entity's handle is empty, and the blob of a handle or of a
/// client's request (null when it serves neither).
/// </summary>
public abstract class BaseBusinessBlobApi
{
    public virtual bool IsLoadSupportedByService(string interfaceName, string path) => false;

    public virtual bool IsNullHandle(object entity, string interfaceName, string path) => false;

    public virtual Task<BlobInfo> GetBlobInfoAsync(Handle handle, IMiddlewareContext middlewareContext)
        => Task.FromResult<BlobInfo>(null);

    public virtual Task<BlobInfo> GetBlobInfoAsync(BlobLoadClientHandle clientHandle, IMiddlewareContext middlewareContext)
        => Task.FromResult<BlobInfo>(null);
}

/// <summary>
/// A client's request of a blob: the entity (interface name and key values), the column (path),
/// and the blob token that the client holds, if any.
/// </summary>
public class BlobLoadClientHandle
{
    public string InterfaceName { get; set; }

    public string Path { get; set; }

    public object[] PKValues { get; set; }

    public string JsonWebToken { get; set; }
}

public interface IMimeMappingService
{
    /// <summary>
    /// The MIME type of a file name or extension; application/octet-stream when unknown.
    /// </summary>
    string Map(string fileNameOrExt);
}

public class MimeMappingService : IMimeMappingService
{
    private readonly FileExtensionContentTypeProvider _provider = new();

    public string Map(string fileNameOrExt)
    {
        var name = string.IsNullOrEmpty(fileNameOrExt) ? "" : fileNameOrExt.Contains('.') ? fileNameOrExt : "." + fileNameOrExt;
        return _provider.TryGetContentType(name, out var type) ? type : "application/octet-stream";
    }
}
