using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент логики объединения контактов
    /// </summary>
    public class CustomArgumentContactJoin
    {
        /// <summary>
        /// Контакт, в котором объединяются все остальные и который сохранится только после склейки
        /// </summary>
        public long? isnContact { get; set; }

        /// <summary>
        /// Контакты, которые склеиваются и которые будут после этого удалены
        /// </summary>
        public long?[] isnContactsForJoin { get; set; }
    }
}
