using Briraria.Delo.Platform.Storage.Exceptions;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// При подписании добавляем возможность отметки времени для должностных лиц, подписавших юридической ЭП
    /// </summary>
    public class CustomArgumentPrjApplyExecEds
    {

    }
}
