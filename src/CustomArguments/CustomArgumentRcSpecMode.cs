namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// A card may carry several modes at once, so the code must test membership in the array rather
    /// than compare against a single value.
    /// </summary>
    public class CustomArgumentRcSpecMode
    {
        /// <summary>
        /// Режим, при котором учётная карточка не будет перерегистрирована  в случае изменения вышестоящей карточки
        /// (скрывается окно с предупреждением о необходимости перерегистрации).
        /// </summary>
        public const string FORWARD_FILL_ON_UPDATE = "FORWARD_FILL_ON_UPDATE";

        /// <summary>
        /// Режим при котором карточка не перерегистрируется при обновлении, auto карточка также не перерегистрируется, в таком режиме делаются ЗК
        /// </summary>
        public const string HOLD_CARD_ON_UPDATE = "HOLD_CARD_ON_UPDATE";

        /// <summary>
        /// May be null or empty when no special mode is requested, so callers need to guard before
        /// searching it.
        /// </summary>
        public string[] modes { get; set; }   // режимы перечисляются без датых скобок в одну строку через запятую
                                              // например: FORWARD_FILL_ON_UPDATE, HOLD_CARD_ON_UPDATE
    }
}
