namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент пользовательского метода использования удалённых РК при регистрации
    /// </summary>
    public class CustomArgumentUseDeletedNumbers
    {
    }
}
