namespace Briraria.Delo.Platform.Storage.Constants
{
    /// <summary>
    /// Константы категорий адресной книги.
    /// </summary>
    public class ArCategoryKind
    {

        /// <summary>
        /// ID записи Адресной книги для Регистрационного документа из КСПД.
        /// </summary>
        public const int RC = 3;

        /// <summary>
        /// ID записи Адресной книги для Рубрики.
        /// </summary>
        public const int Rubric = 4;

        /// <summary>
        /// ID записи Адресной книги для Организации.
        /// </summary>
        public const int Organization = 12;

        /// <summary>
        /// ID записи Адресной книги для Физического лица.
        /// </summary>
        public const int Citizen = 13;
    }
}
