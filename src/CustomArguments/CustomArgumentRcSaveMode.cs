/*
 * Carries a save-mode string and tests it against two fixed codes using exact, case-sensitive
 * string equality.
 */
namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Аргумент пользовательского режима сохранения документа
    /// </summary>
    public class CustomArgumentRcSaveMode
    {
        public const string RC_SAVE_MODE_REGISTR = "registr";
        public const string RC_SAVE_MODE_REESTR = "reestr";

        public string rcSaveMode { get; set; }

        /// <summary>
        /// Returns false when rcSaveMode is null or differs only in case, e.g. "Registr".
        /// </summary>
        public bool IsRcSaveModeRegistr()
        {
            return rcSaveMode == RC_SAVE_MODE_REGISTR;
        }

        public bool IsRcSaveModeReestr()
        {
            return rcSaveMode == RC_SAVE_MODE_REESTR;
        }
    }
}
