using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Логика добавления комментариев в информационную группу для файла в команде set при удалении версий и ссылок
    /// </summary>
    public class CustomArgumentLoggingForDeletedFiles
    {
        /// <summary>
        /// Массив комментариев (комментарии должны фиксироваться только по удачным операциям)
        /// </summary>
        public string[] comments { get; set; }
    }
}
