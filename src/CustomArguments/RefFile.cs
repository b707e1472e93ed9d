using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент пользовательского метода "Создать файл из буфера"
    /// </summary>
    public class RefFileFromBuffer
    {
        /// <summary>
        /// isn буфера, на основе которого будет создан файл
        /// </summary>
        public long IsnRefFile { get; set; }

        /// <summary>
        /// Организация (isn, вернет ошибку, если передан несуществующий isn)
        /// </summary>
        public long? IsnRefFileBatch { get; set; }

        /// <summary>
        /// Имя файла
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Примечание
        /// </summary>
        public string VersionNote { get; set; }

        /// <summary>
        /// Копировать подписи версии
        /// </summary>
        public bool? CopyEds { get; set; }

        /// <summary>
        /// Применить подписи версии
        /// </summary>
        public bool? ApplyEds { get; set; }

        /// <summary>
        /// Снять блокировку
        /// </summary>
        public bool? ReleaseLock { get; set; }

        /// <summary>
        /// №п.п. осн
        /// </summary>
        public long? Ordernum { get; set; }

        /// <summary>
        /// Копировать свойства
        /// </summary>
        public bool? CopyProperties { get; set; }

        /// <summary>
        /// Уровень безопасности
        /// </summary>
        public long? Securlevel { get; set; }

        /// <summary>
        /// Режим доступа
        /// </summary>
        public Briraria.Delo.Platform.Storage.Model.FileAccessMode? AccessMode { get; set; }

        /// <summary>
        /// Список пользователей/групп с доступом при дискреционном доступе к выбранному файлу
        /// </summary>
        public string[] RefFileAccesses { get; set; }

        /// <summary>
        /// Скрыть при печати
        /// </summary>
        public long? IsHidden { get; set; }

        /// <summary>
        /// Разрешить отправку файла по СМЭВ
        /// </summary>
        public long? SendEnabled { get; set; }
    }

    /// <summary>
    /// Аргумент пользовательского метода "Восстановить файл (-ы) из буфера"
    /// </summary>
    public class RestoreRefFile
    {
        /// <summary>
        /// isn буфера, на основе которого  будет создан файл
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Имя файла
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Примечание
        /// </summary>
        public string VersionNote { get; set; }

        /// <summary>
        /// Снять блокировку
        /// </summary>
        public bool? ReleaseLock { get; set; }
    }
}
