using Briraria.Platform.Storage;
using Briraria.Delo.Platform.Storage.Services;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Вывод события - произведена попытка выполнить пользовательскую логику, вызывающую храмиую процедуру
    /// </summary>
    public class CustomArgumentLogicFromTask
    {
    }
}
