namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент пользовательского метода переноса прилагаемых файлов на вышестоящий уровень
    /// </summary>
    public class CustomArgumentTransferChild
    {
    }
}
