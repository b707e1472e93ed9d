using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob.BlobUris;
using System.Data.Common;

namespace Briraria.Delo.Platform.Storage.Services.Blob.BlobUris;

/// <summary>
/// Расширенный uri для FileContents
/// </summary>
public class FileContentsDbUri : DbUri
{
    /// <summary>
    /// Колонка компрессии
    /// </summary>
    public string ComprFlagName { get; set; }
    /// <summary>
    /// Колонка номера(последовательности)
    /// </summary>
    public string OrderNumberName { get; set; }
}
