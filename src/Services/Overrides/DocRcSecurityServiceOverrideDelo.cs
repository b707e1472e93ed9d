using System.Security.Claims;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Сервис, возвращающий право доступа к карточке к делопроизводству
    /// </summary>
    internal class DocRcSecurityServiceOverrideDelo : IDocRcSecurityServiceOverride
    {
        /// <inheritdoc />
        public bool NeedDbAccess => false;
    }
}
