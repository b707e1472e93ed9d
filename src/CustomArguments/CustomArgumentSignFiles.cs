namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент пользовательского метода для обновления ЭП файла, ЭП резолюции
    /// </summary>
    public class CustomArgumentSignFiles
    {
        // ISN подписей ЭП, которые не надо подписывать 
        public long[] isnEdsExcluded { get; set; }
    }
}
