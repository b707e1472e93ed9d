namespace Briraria.Delo.Platform.Storage.Services;

/// <summary>
/// Where the report scheduler keeps its report files: the check that its storage is configured,
/// and the plain file operations on the stored reports.
/// </summary>
public interface IReportStorageService
{
    /// <summary>
    /// Checks that the report scheduler settings and the SMB share settings they name exist;
    /// throws a business error when either is missing.
    /// </summary>
    Task ValidateFileStorageAsync();

    /// <summary>
    /// The size in bytes of a stored report file.
    /// </summary>
    long GetFileSize(string filePath);

    /// <summary>
    /// Deletes a stored report file when there is one.
    /// </summary>
    void DeleteIfExists(string filePath);
}
