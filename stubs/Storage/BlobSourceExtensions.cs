// Stand-in for the host platform's blob handle (Briraria.Platform.Storage.Blob.Handle.SetSource):
// in the host a blob property is a handle that knows its entity and column, and SetSource makes the
// save copy another handle's contents into it. The model keeps blob columns as plain values, which
// know no owner, so the copy cannot be carried out here.
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Platform.Storage;

public static class BlobSourceExtensions
{
    /// <summary>
    /// Takes the contents of <paramref name="source"/> into this blob when the context saves.
    /// Always throws <see cref="NotSupportedException"/>: a plain value cannot say which entity's
    /// column it is, and dropping the copy silently would lose the contents.
    /// </summary>
    public static void SetSource(this string handle, string source, IMiddlewareContext context)
        => throw new NotSupportedException("Blob contents are not modelled as handles: SetSource cannot copy them.");
}
