using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент логики журнала при удалении дела из описи
    /// </summary>
    public class CustomArgumentJournalOpisDel
    {
    }
}
