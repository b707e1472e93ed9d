namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент пользовательского метода подписки на файл
    /// </summary>
    public class CustomArgumentSubscribeToFileChanges
    {
    }
}
