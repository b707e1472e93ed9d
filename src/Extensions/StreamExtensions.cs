/*
 * Reads a whole stream into a byte array sized exactly to its content. When the stream can seek,
 * reading starts at position 0 and the original position is restored afterwards. The buffer grows
 * in 4096-byte steps, and a one-byte probe decides whether it has to grow.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    /// <summary>
    /// Представляет методы-расширения <see cref="Stream"/>.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Считывает все байты потока, принудительно выполняя перемещение полезной нагрузки для массива большего размера,
        /// вместо того, чтобы сразу отсекать последние нулевые байты в массиве byte[]
        /// </summary>
        /// <param name="stream">Поток</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns>Массив байтов</returns>
        public static async Task<byte[]> ReadToEndAsync(this Stream stream, CancellationToken cancellationToken = default)
        {
            const int BufferLength = 4096;

            // On a stream that can't seek, reading starts at the current position and nothing is
            // restored.
            long originalPosition = 0;
            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[BufferLength];
                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = await stream.ReadAsync(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead, cancellationToken)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // A full buffer may just mean the stream ended at exactly that size. Reading
                    // one byte tells the two cases apart: -1 means the end, so no extra block is
                    // allocated. For example, a 4096-byte stream returns the 4096-byte array
                    // itself.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int lastByte = stream.ReadByte();
                        if (lastByte != -1)
                        {
                            // The probed byte goes at index totalBytesRead, right after the copied
                            // data, and is counted; e.g. 4096 becomes 4097 inside an 8192-byte
                            // array.
                            byte[] newBuffer = new byte[readBuffer.Length + BufferLength];
                            Buffer.BlockCopy(readBuffer, 0, newBuffer, 0, readBuffer.Length);
                            Buffer.SetByte(newBuffer, totalBytesRead, (byte)lastByte);
                            readBuffer = newBuffer;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // A copy is made only when the array has spare room.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }

                return buffer;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }
    }
}
