using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Заполнение поля "Удалено" в дочерних записях
    /// </summary>
    public class CustomArgumentCascadeUpdateDeleted
    {

    }
}
