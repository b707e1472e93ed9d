using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Каскад на ветке: подразделение -> старый зам (область по действующему период) -> РКПД -> новый зам (область по основанию на поручения)
    /// </summary>
    public class CustomArgumentDepartmentCascadeDates
    {

    }
}
