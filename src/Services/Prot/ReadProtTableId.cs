using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Prot
{
    /// <summary>
    /// Константы используемые при получении протоколирования для эл. карточки DocRc
    /// </summary>
    /// <remarks>
    /// Протоколирование получается посредством запроса ExecuteSQL
    /// </remarks>
    public class ReadProtTableId
    {
        /// <summary>
        /// Оригигнал
        /// </summary>
        public const string REF_FILE = "F";

        /// <summary>
        /// Проект
        /// </summary>
        public const string PRJ_RC = "P";
    }
}
