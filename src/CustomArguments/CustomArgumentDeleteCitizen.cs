using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент удаления записи PRJ_CITIZEN и ADDRESS*
    /// </summary>
    public class CustomArgumentDeleteCitizen
    {

    }
}
