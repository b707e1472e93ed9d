namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент пользовательского метода для сохранения и получения без сохранения информации о файле для редактирования
    /// </summary>
    public class CustomArgumentTempRcFileInfo
    {
        // Код группы дел
        public string dueDocgroup { get; set; }

        // Тип файла 
        public long? refFileType { get; set; }

        // Вид файла 
        public string refFileTypeName { get; set; }

        // Загружено Кб осн 
        public long? loadedKBytesMain { get; set; }

        // Загружено Кб прил 
        public long? loadedKBytesChild { get; set; }
    }
}
