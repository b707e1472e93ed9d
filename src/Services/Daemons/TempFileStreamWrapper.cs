using System.IO;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Daemons
{
    /// <summary>
    /// A stream over a temporary file that deletes the file when it is disposed; a file that cannot
    /// be deleted then is left to FileDeleteDaemon.
    /// </summary>
    public class TempFileStreamWrapper : FileStream
    {
        private readonly FileDeleteHelperService _fileDeleteHelperService;
        private bool _deleted;

        public TempFileStreamWrapper(string path, FileMode mode, FileAccess access, FileDeleteHelperService fileDeleteHelperService)
            : base(path, mode, access, FileShare.Read)
        {
            _fileDeleteHelperService = fileDeleteHelperService;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            DeleteFile();
        }

        public override async ValueTask DisposeAsync()
        {
            await base.DisposeAsync();
            DeleteFile();
        }

        private void DeleteFile()
        {
            if (_deleted)
            {
                return;
            }
            _deleted = true;
            _fileDeleteHelperService.DeleteOrQueueFile(Name);
        }
    }
}
