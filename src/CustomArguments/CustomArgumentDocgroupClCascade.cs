using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Параметры каскадного обновления для ветки: группа-спец индекс дела - класс дела
    ///(+ ограничения доступа к нинформации, хранящейся только в дочерней в св-ве класса дела)
    /// </summary>
    public class CustomArgumentDocgroupClCascade
    {
        /// <summary>
        /// Закрыта ли регистрационная информация в документах, принадлежащих группе.
        /// </summary>
        public bool regDateProtected { get; set; }
        /// <summary>
        /// A bool even though the name looks like a key.
        /// </summary>
        public bool isnDocvid { get; set; }
    }
}
