namespace Briraria.Delo.Platform.Storage.Constants
{
    /// <summary>
    ///     Дополнительные пользовательские утверждения внутри маркера безопасности.
    /// </summary>
    public static class BrirariaClaimTypesDelo
    {
        /// <summary>
        /// Приложение платформы документооборота, от имени которого выполняется обращение.
        /// </summary>
        public const string BrirariaDeloApp = "http://schemas.briraria.ru/platform/identity/claims/eosdeloapp";
    }
}
