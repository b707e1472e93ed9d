using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент автоматической регистрации ДЛ
    /// </summary>
    internal class CustomArgumentPrjAutoReg
    {
        /// <summary>
        /// The project card that is being registered.
        /// </summary>
        public IPrjRc PrjRc { get; init; }
    }
}
