using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент обработки изменения статуса ЭП РК (для обработки связанной цепочки верхнего и нижнего уровня)
    /// </summary>
    [System.Obsolete("Не используется")]
    public class CustomArgumentChangeEdsStatus
    {

    }
}
