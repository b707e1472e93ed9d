using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    /// <summary>
    /// Используйте StreamScanRightBase
    /// </summary>
    [System.Obsolete("Используйте StreamScanRightBase")]
    public enum StreamScanRight
    {
        /// <summary>
        /// Возможность сканирования документов в потоке
        /// </summary>
        Run = 1,

        /// <summary>
        /// Возможность выполнять на сервере администрирования
        /// </summary>
        Adm = 2,

        /// <summary>
        /// Печать штрихкодов
        /// </summary>
        PrintBarcode = 3
    }
}
