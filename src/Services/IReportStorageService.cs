using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services
{
    public interface IReportStorageService
    {
        /// <summary>
        /// Validation is the only async member; the size and delete calls work on a single path
        /// synchronously.
        /// </summary>
        Task ValidateFileStorageAsync();

        long GetFileSize(string filePath);

        void DeleteIfExists(string filePath);
    }

}
