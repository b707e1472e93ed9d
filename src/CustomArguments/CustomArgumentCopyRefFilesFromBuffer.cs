using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент копирования файлов из буфера
    /// </summary>
    public class CustomArgumentCopyRefFilesFromBuffer
    {
        /// <summary>
        /// Коды файлов
        /// </summary>
        public RefFileFromBuffer[] RefFiles  { get; set; }

    }
}
