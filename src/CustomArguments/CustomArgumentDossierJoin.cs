using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент логики объединения дел
    /// </summary>
    public class CustomArgumentDossierJoin
    {
        /// <summary>
        /// Класс дела, в котором объединяются все остальные и который сохранится только после склейки
        /// </summary>
        public long isnDossier { get; set; }

        /// <summary>
        /// Классы дела, которые склеиваются и которые будут после этого удалены
        /// </summary>
        public long[] isnDossiersForJoin { get; set; }
    }
}
