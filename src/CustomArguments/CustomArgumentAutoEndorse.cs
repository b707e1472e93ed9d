using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент аутоподписи
    /// </summary>
    public class CustomArgumentAutoEndorse
    {
        /// <summary>
        /// Тип визы
        /// </summary>
        public long? isnVisaType { get; set; }
    }
}
