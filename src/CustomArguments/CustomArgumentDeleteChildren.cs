using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент удаляет дочерние записи у удаляемой по условию
    /// </summary>
    public class CustomArgumentDeleteChildren
    {

    }
}
