using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Обоснование удаления РКПД для записи в журнал
    /// </summary>
    internal class CustomArgumentDocDeleteReason
    {
        /// <summary>
        /// Text written to the journal for the deletion.
        /// </summary>
        public string Reason { get; set; }
    }
}
