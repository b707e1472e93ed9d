using Briraria.Delo.Platform.Storage.Model;

using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// The default answer is false, so without an override no visa sign is treated as
    /// date-protected.
    /// </summary>
    public interface IPrjSignFunctionsOverride
    {
        /// <summary>
        /// Регистрируется СР защиты протоколом по датам визы
        /// </summary>
        Task<bool> PrjVsDateProtectedAsync(IPrjVisaSign prjVisaSign, CancellationToken cancellationToken = default) => Task.FromResult(false);
    }
}
