namespace Briraria.Delo.Platform.Storage.Constants
{
    /// <summary>
    /// Константы умолчания.
    /// </summary>
    public class DefaultConstants
    {
        /// <summary>
        /// Название параметра, отвечающего за тип БД Деловой документации ("Oracle"/"MsSql").
        /// </summary>
        public const string EDMSPARM_DB = "DB";

        /// <summary>
        /// Название параметра, отвечающего за тип БД Архива деловой документации ("Oracle"/"MsSql").
        /// </summary>
        public const string EDMSPARM_DB2 = "DB2";

        /// <summary>
        /// Название параметра, отвечающего за путь к хранилищу электронных файлов деловой документации.
        /// </summary>
        public const string EDMSPARM_STORAGE = "STORAGE";

        /// <summary>
        /// Название параметра, содержащего строку подключения к БД файлового хранилища деловой документации.
        /// </summary>
        /// <remarks>
        /// Составляется путем добавления к имени параметра суффикса в виде двузначного кода файлового хранилища.
        /// </remarks>
        public const string EDMSPARM_GRSTORAGE12 = "GRStorage12";

        /// <summary>
        /// Значение ISN глобального владельца.
        /// </summary>
        public const int ISN_USER_OWNER_GLOBAL = -99;

        /// <summary>
        /// Префикс, определяющий принадлежность имени к переменной SQL.
        /// </summary>
        public const string SQL_VARIABLE_PREFIX = "@";

        /// <summary>
        /// Код операции "Пользователь Id не найден"
        /// </summary>
        public const int USER_ID_NOT_FOUND = -1;

        /// <summary>
        /// nameof makes the value equal to the constant's own name, so renaming the constant
        /// changes the stored key too.
        /// </summary>
        public const string FORCE_DELETE_AR_DESCRIPT = nameof(FORCE_DELETE_AR_DESCRIPT);

        /// <summary>
        /// Bytes per kilobyte, for example 5120 bytes / KB_SIZE = 5 KB.
        /// </summary>
        public const int KB_SIZE = 1024;

        /// <summary>
        /// Builds a key from the code and the arguments, each joined by an underscore.
        /// GetResource("ERR", 1, "x") gives "ERR_1_x". With no arguments the result still ends in
        /// "_", as in "ERR_". Null arguments become empty segments.
        /// </summary>
        public static string GetResource(string code, params object[] argsKeys)
        {
            return code + "_" + string.Join("_", argsKeys);
        }

        /// <summary>
        /// Код департамента-владельца Глобально.
        /// </summary>
        public const string DEFAULT_DEPARTMENT_DUE = "0.";

        /// <summary>
        /// Категория основного файла шаблонов документа
        /// </summary>
        public const string DOC_TEMPLATES_MAIN_CATEGORY = "Основной файл документа";

        /// <summary>
        /// Код категории оболочки документа архива 'EDS Hard Copy'
        /// </summary>
        public const string ResHardCopyCategory = "EDS Hard Copy";

        /// <summary>
        /// Опознавательная строка для резолюции перенаправления проекта
        /// </summary>
        public const string RESOLUTION_REDIRECT = "#Перенаправление_проекта_резолюции";

        /// <summary>
        /// Префикс для предопределённых сущностей
        /// </summary>
        public const string ISN_PREFIX = "ISN#";

        /// <summary>
        /// Категория буфера регистрации "МЭДО входящие"
        /// </summary>
        public const string BUF_FOLDER_MEDO = "МЭДО входящие";

        /// <summary>
        /// Категория буфера регистрации "СДМО"
        /// </summary>
        public const string BUF_FOLDER_SDMO = "СДМО";
    }
}
