// Stand-in for the host platform's blob addresses (Briraria.Platform.Storage.Blob.BlobUris): where
// the contents of a blob live (a file of the file system here).
namespace Briraria.Platform.Storage.Blob.BlobUris;

public abstract class BlobUri
{
}

/// <summary>
/// Contents kept as a file at Path.
/// </summary>
public class FileSystemUri(string path) : BlobUri
{
    public string Path { get; } = path;
}
