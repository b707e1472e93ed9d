/*
 * Makes streams seekable. A non-seekable stream is copied into a temporary file, and the file
 * stream, rewound to its start, is returned. Seekable streams come back unchanged. The Handle
 * overload first gets the stream through the accessor, and after copying it disposes the source.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Middleware;
using Briraria.Delo.Platform.Storage.Services.Daemons;
using Microsoft.Extensions.Logging;

namespace Briraria.Delo.Platform.Storage.Services.Blob
{
    public class StreamWrapHelperService
    {
        private readonly IHandleStreamAccessor _handleStreamAccessor;
        private readonly FileDeleteHelperService _fileDeleteHelperService;
        private readonly ILogger _logger;

        public StreamWrapHelperService(IHandleStreamAccessor handleStreamAccessor, FileDeleteHelperService fileDeleteHelperService, ILogger<StreamWrapHelperService> logger)
        {
            _handleStreamAccessor = handleStreamAccessor;
            _fileDeleteHelperService = fileDeleteHelperService;
            _logger = logger;
        }

        public async Task<Stream> WrapAsync(Stream stream)
        {
            // No copy is made, so the caller receives, and owns, the original stream.
            if (stream.CanSeek)
            {
                return stream;
            }

            // A GUID name keeps concurrent calls apart. FileMode.CreateNew throws IOException if
            // the file already exists.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            _logger.LogDebug("Создание файла по пути {path}", path);
            
            var sw = new Stopwatch();
            sw.Start();
            
            // The caller must dispose the returned wrapper.
            TempFileStreamWrapper ss = new TempFileStreamWrapper(path, FileMode.CreateNew, FileAccess.ReadWrite, _fileDeleteHelperService);
            await stream.CopyToAsync(ss);
            // Rewinding is needed because the copy leaves the position at the end, and readers
            // would otherwise see no data.
            ss.Position = 0;
            
            sw.Stop();
            _logger.LogInformation("Успешное создание временного файла {path}, размер (байты) - {fileSize}, времени затрачено (мс) - {elapsed}", path, ss.Length, sw.ElapsedMilliseconds);
    
            return ss;
        }
        
        public async Task<Stream> WrapAsync(global::Briraria.Platform.Storage.Blob.Handle handle, MiddlewareContextBase context)
        {
            var stream = await _handleStreamAccessor.GetStreamAsync(handle, context);
            // A seekable stream is returned here so that the finally block below never disposes a
            // stream the caller still needs.
            if (stream.CanSeek)
            {
                return stream;
            }

            try
            {
                return await WrapAsync(stream);
            }
            finally
            {
                // Disposal runs even if the copy fails. The temp-file stream returned on success
                // stays open, because it is separate from this source.
                await stream.DisposeAsync();
            }
        }
    }
}
