using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент регистрации РКПД
    /// </summary>
    public class CustomArgumentRcInReg
    {
    }
}
