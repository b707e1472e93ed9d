using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент логики объединения классификаторов
    /// </summary>
    public class CustomArgumentClassifJoin
    {
        /// <summary>
        /// Классификатор, в котором объединяются все остальные и который сохранится только после склейки
        /// </summary>
        public long isnLclassif { get; set; }

        /// <summary>
        /// Классификаторы, которые склеиваются и которые будут после этого удалены
        /// </summary>
        public long[] isnLclassifsForJoin { get; set; }
    }
}
