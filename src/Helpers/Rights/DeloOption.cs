using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    /// <summary>
    /// Используйте класс SubSystemBase
    /// </summary>
    [System.Obsolete("Используйте SubSystemBase")]
    public enum DeloOption
    {
        /// <summary>
        /// DELO Web Client
        /// </summary>
        DeloWeb = 2,

        /// <summary>
        /// Модуль сканирования документов (основная конфигурация)
        /// </summary>
        Scan = 3,

        /// <summary>
        /// Модуль сканирования документов  в потоке
        /// </summary>
        StreamScan = 4,

        /// <summary>
        /// Система электронной цифровой подписи  (контроль СКЗИ Crypto.NET)
        /// </summary>
        Eds = 6,
        
        /// <summary>
        /// Напечатать штрих-код для документационных карточек
        /// </summary>
        PrintBarCode = 16,

        /// <summary>
        /// Компонент для оповещений пользователей
        /// </summary>
        Notification = 17,

        /// <summary>
        /// Модуль сканирования документов (конфигурация для поиска штрих-кода)
        /// </summary>
        FindBarCode = 18,
        
        /// <summary>
        /// Автоматизированное рабочее место (АРМ) - Технология организации рабочего пространства
        /// </summary>
        ARM = 26,
        
        /// <summary>
        /// АРМ-СЭИ
        /// </summary>
        Competitive = 28,

        /// <summary>
        /// Вывод текста в блокнот
        /// </summary>
        EDITORMO = 42,
    }
}
