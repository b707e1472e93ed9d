using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Без обработки связи между таблицами pare* и prj_ref_link
    /// </summary>
    internal class CustomArgumentPareRefLinkSkip
    {

    }
}
