// Stand-in for the host platform's file content converters (Briraria.Platform.Storage): the RTF
// reader that takes a text's bytes from its stream, and the RTF to MS Word converter. The stand-in
// converter gives the RTF content as it is (an RTF document opens in MS Word); the host's renders
// it anew.
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Platform.Storage;

public class RtfFakeFileContentStreamConverter
{
    /// <summary>
    /// The content of the stream, read to its end.
    /// </summary>
    public byte[] FileContentToBytes(Stream stream)
    {
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }
}

public class Rtf2MsWordFileContentStreamConverter
{
    /// <summary>
    /// The content converted for MS Word.
    /// </summary>
    public async Task<byte[]> FileContentToStreamAsync(Stream source, object options, IMiddlewareContext context, CancellationToken cancellationToken = default)
    {
        using var memory = new MemoryStream();
        await source.CopyToAsync(memory, cancellationToken);
        return memory.ToArray();
    }
}
