using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент для пропуска выполнения логики в команде set PRJ_DOC при каскадном обновлении информационной группы дела
    /// </summary>
    public class CustomArgumentPrjDocSkipLogic
    {

    }
}
