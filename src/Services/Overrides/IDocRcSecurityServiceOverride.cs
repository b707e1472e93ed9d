namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Read-only through this interface, so the implementer fixes the value.
    /// </summary>
    public interface IDocRcSecurityServiceOverride
    {
        /// <summary>
        /// Методы класса DocRcSecurityService вызывают обращения к базе.
        /// Отказ от использования функциональности в некоторых случаях может повысить производительность.
        /// </summary>
        bool NeedDbAccess { get; }
    }
}
