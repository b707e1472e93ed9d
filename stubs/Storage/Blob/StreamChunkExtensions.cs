// Stand-in for the host platform's stream extension of the blob processors
// (Briraria.Platform.Storage.Blob): a chunk read whole.
namespace Briraria.Platform.Storage.Blob;

public static class StreamChunkExtensions
{
    /// <summary>
    /// Reads into buffer from offset until count bytes are read or the stream ends; returns the
    /// number read (less than count only at the end of the stream).
    /// </summary>
    public static async Task<int> ReadChunkAsync(this Stream stream, byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
    {
        var total = 0;
        while (total < count)
        {
            var read = await stream.ReadAsync(buffer.AsMemory(offset + total, count - total), cancellationToken);
            if (read == 0)
                break;
            total += read;
        }
        return total;
    }
}
