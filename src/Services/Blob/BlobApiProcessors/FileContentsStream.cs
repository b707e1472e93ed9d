using System.Data.Common;

namespace Briraria.Delo.Platform.Storage.Services.Blob.BlobApiProcessors;

/// <summary>
/// The contents of a file read from its chunk rows (the contents column first, the compression
/// flag second, in their order): a forward-only stream that reads one row at a time and expands a
/// chunk whose compression flag is set. It owns the reader, and the connection when one is given.
/// </summary>
public class FileContentsStream : Stream
{
    private const int INITIAL_EXPAND_SIZE = 64 * 1024;

    private readonly DbDataReader _reader;
    private readonly DbConnection? _connection;
    private byte[] _chunk = [];
    private int _chunkPosition;
    private long _position;
    private bool _finished;

    public FileContentsStream(DbDataReader reader, DbConnection? connection)
    {
        _reader = reader;
        _connection = connection;
    }

    public override bool CanRead => true;

    public override bool CanSeek => false;

    public override bool CanWrite => false;

    public override long Length => throw new NotSupportedException();

    public override long Position
    {
        get => _position;
        set => throw new NotSupportedException();
    }

    public override int Read(byte[] buffer, int offset, int count)
        => ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        => ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        if (buffer.Length == 0)
        {
            return 0;
        }
        // The next row is read only when the current chunk is used up; empty rows are skipped.
        while (_chunkPosition >= _chunk.Length)
        {
            if (_finished || !await _reader.ReadAsync(cancellationToken))
            {
                _finished = true;
                return 0;
            }
            _chunk = ReadChunk();
            _chunkPosition = 0;
        }
        var count = Math.Min(buffer.Length, _chunk.Length - _chunkPosition);
        _chunk.AsMemory(_chunkPosition, count).CopyTo(buffer);
        _chunkPosition += count;
        _position += count;
        return count;
    }

    /// <summary>
    /// The current row's chunk, expanded when its compression flag is set (not null and not 0).
    /// </summary>
    private byte[] ReadChunk()
    {
        var data = _reader.IsDBNull(0) ? [] : (byte[])_reader.GetValue(0);
        var compressed = !_reader.IsDBNull(1) && Convert.ToInt64(_reader.GetValue(1)) != 0;
        return compressed ? Expand(data) : data;
    }

    /// <summary>
    /// The expanded chunk; the output buffer grows until it holds the whole of it.
    /// </summary>
    private static byte[] Expand(byte[] data)
    {
        // n two-byte codes expand to at most n(n+1)/2 bytes (each code's string is at most one
        // byte longer than the one before), so the buffer never has to grow past that.
        long codes = data.Length / 2;
        var limit = (int)Math.Min(Array.MaxLength, codes * (codes + 1) / 2 + 1);
        var size = Math.Min(limit, Math.Max(INITIAL_EXPAND_SIZE, data.Length * 4));
        while (true)
        {
            var output = new byte[size];
            try
            {
                var length = new ArchiveExpand().Expand(data, output, data.Length);
                Array.Resize(ref output, length);
                return output;
            }
            catch (InvalidDataException) when (size < limit)
            {
                // A chunk larger than the buffer is expanded again into a larger one; bad data
                // fails at the limit too and is let through there.
                size = (int)Math.Min(limit, size * 2L);
            }
        }
    }

    public override void Flush()
    {
    }

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

    public override void SetLength(long value) => throw new NotSupportedException();

    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _reader.Dispose();
            _connection?.Dispose();
        }
        base.Dispose(disposing);
    }

    public override async ValueTask DisposeAsync()
    {
        await _reader.DisposeAsync();
        if (_connection != null)
        {
            await _connection.DisposeAsync();
        }
        await base.DisposeAsync();
    }
}
