namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент пользовательского метода удаления файлов из веб-кабинета
    /// </summary>
    public class CustomArgumentRemoveFromCabinet
    {
    }
}
