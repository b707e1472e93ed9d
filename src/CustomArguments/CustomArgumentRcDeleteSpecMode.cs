using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент для удаления ДЛ с особым режимом работу
    /// </summary>
    public class CustomArgumentRcDeleteSpecMode
    {
        /// <summary>
        /// Удаление проекта документа
        /// </summary>
        public const string DELETE_PRJ = "DELETE_PRJ";

        /// <summary>
        /// Возврат статуса проекта подготовки ДЛ
        /// </summary>
        public const string RETURN_PRJ_STAGE = "RETURN_PRJ_STAGE";

        /// <summary>
        /// Режимы работы
        /// </summary>
        public string[] modes { get; set; }
    }
}
