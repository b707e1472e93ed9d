using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент для удаления связанных версий при удалении ссылки
    /// </summary>
    public class CustomArgumentDeleteVersion
    {

    }
}
