/*
 * Defers deletion of file-system blobs until RemoveAddedAsync is called, while blobs of other URI
 * types are deleted at once. AddToListOrRemoveAsync queues each file-system blob in memory and
 * also saves a CustomStorage record tagged with KEY, whose Ordernum is the ref-file id and whose
 * Value is the serialized URI. RemoveAddedAsync then deletes every queued blob it can, removes the
 * matching records through the injected context and empties the queue. The calls are therefore
 * expected in that order on one instance.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.BlobUris;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;
using Briraria.Platform.Storage.Middleware;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Blob
{
    public class BlobApiCleaner
    {
        private const string KEY = "BlobApiCleaner_RefFile_ForDelete";
        private const string DELIMITER = "$$";

        private readonly IBlobApi _blobApi;
        private readonly IDataContext _db;
        private readonly ILogger<BlobApiCleaner> _logger;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Holds pairs of ref-file id and serialized key waiting for RemoveAddedAsync; the list is
        /// cleared only after their records have been saved as deleted.
        /// </summary>
        private readonly List<(long refFile, string serializedKey)> _filesForDelete = new List<(long refFile, string serializedKey)>();

        public BlobApiCleaner(IBlobApi blobApi, IDataContext db, ILogger<BlobApiCleaner> logger, IServiceScopeFactory serviceScopeFactory)
        {
            _blobApi = blobApi;
            _db = db;
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
        }

        /// <summary>
        /// Produces "FileSystemUri$$" followed by the path; any other URI type yields an empty
        /// string.
        /// </summary>
        private string SerializeKey(BlobUri blobUri)
        {
            var result = "";

            if (blobUri is FileSystemUri fsUri)
            {
                result = "FileSystemUri" + DELIMITER + fsUri.Path;
            }

            return result;
        }

        private BlobUri DeserializeKey(string key)
        {
            BlobUri result = null;

            var parts = key.Split(DELIMITER);

            if (parts.Length == 0)
            {
                return null;
            }

            // Only a two-part key is read back, so a path that itself contains "$$" gives null and
            // its blob is skipped.
            if (parts[0] == "FileSystemUri" && parts.Length == 2)
            {
                result = new FileSystemUri(parts[1]);
            }

            return result;
        }

        public async Task RemoveAddedAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            if (!_filesForDelete.Any())
            {
                return;
            }

            foreach (var item in _filesForDelete)
            {
                var strKey = item.serializedKey;
                // Each failure is logged and the loop goes on, so one blob that cannot be deleted
                // does not stop the rest.
                try
                {
                    var blobUri = DeserializeKey(strKey);

                    if (blobUri != null)
                    {
                        await _blobApi.DeleteAsync(blobUri, cancellationToken);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Ошибка удаления содержимого файла.");
                }
            }

            // Records are looked up by ref-file id whether or not their blob was deleted above.
            // The ids go to the query as a key-record set joined on Ordernum, and the ValueId
            // filter leaves other CustomStorage rows with the same number untouched.
            var isnRefFileKeys = _filesForDelete.Select(i => new KeyRecord<long>(i.refFile)).ToArray();

            var query = _db.AsQueryable(isnRefFileKeys);

            var refForDelete = await (_db.CustomStorages.Join(query, w => w.Ordernum, s => s.Item1, (w, s) => w).Where(p => p.ValueId == KEY)).ToListAsync(cancellationToken);

            if (refForDelete.Any())
            {
                foreach (var item in refForDelete)
                {
                    _db.SetDeletedState(item);
                }

                await _db.SaveChangesAsync(cancellationToken);
            }

            _filesForDelete.Clear();
        }

        public async Task AddToListOrRemoveAsync(BlobInfo blobInfo, long isnRefFile, IMiddlewareContext context)
        {
            if (blobInfo.Uri is FileSystemUri fsUri)
            {
                var strKey = SerializeKey(fsUri);

                // The in-memory list and the saved record both hold the key, so pending deletions
                // are kept in the database and not only in this instance. The record is saved on
                // its own, apart from the operation's changes.
                _filesForDelete.Add((isnRefFile, strKey));

                using var scope = _serviceScopeFactory.CreateScope();
                var db = scope.ServiceProvider.GetRequiredService<IDataContext>();
                var cs = db.CreateCustomStorage();
                cs.ValueId = KEY;
                cs.Ordernum = isnRefFile;
                cs.Value = strKey;
                db.SetAddedState(cs);

                await db.SaveChangesAsync(context.CancellationToken);
            }
            else
            {
                // Blobs that are not on the file system are deleted immediately, and nothing is
                // queued or saved for them.
                await _blobApi.DeleteAsync(blobInfo.Uri, context.CancellationToken);
            }
        }
    }
}
