using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    /// <summary>
    /// Представляет extension-методы для <see cref="IRefFile"/>.
    /// </summary>
    public static class RefFileExtensions
    {
        /// <summary>
        /// Проверяет, действуют ли максимальный или минимальный срок хранения файла, по типу файла.
        /// </summary>
        /// <returns>
        /// true: максимальный и минимальный срок действуют.
        /// false: срок хранения не установлен.
        /// </returns>
        public static bool CanUseDontdelFlag(this IRefFile refFile)
        {
            // Reads RefFileType.Value, so a file with no type set throws.
            return RefFileHelper.CanUseDontdelFlag(refFile.RefFileType.Value);
        }
    }
}
