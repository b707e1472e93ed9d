using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент обработки изменения кода факта исполнения на уровне резолюции
    /// </summary>
    public class CustomArgumentClearCtrlRes
    {
        /// <summary>
        /// The code value "clear_ctrl_res" for this operation.
        /// </summary>
        public const string CLEAR_CTRL_RES = "clear_ctrl_res";
    }
}
