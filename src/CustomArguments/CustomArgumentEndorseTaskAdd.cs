using Briraria.Platform.Storage;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Exceptions;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Two switches for adding an endorsement task: closing the child task and transferring the
    /// visa.
    /// </summary>
    public class CustomArgumentEndorseTaskAdd
    {
        /// <summary>
        /// Признак закрытия дочернего задания
        /// </summary>
        public bool isCloseChild { get; set; }

        /// <summary>
        /// Признак замены визы
        /// </summary>
        public bool isTransferVisa { get; set; }
    }
}
