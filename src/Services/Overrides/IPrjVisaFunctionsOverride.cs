/*
 * Visa override points for an IPrjVisaSign. Two protection checks default to false, and copying
 * visa logic to an IRefVisa has no default.
 */
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public interface IPrjVisaFunctionsOverride
    {
        /// <summary>
        /// Регистрируется СР защиты протоколом по датам визы.
        /// </summary>
        Task<bool> PrjVsDateProtectedAsync(IPrjVisaSign prjVisaSign, CancellationToken cancellationToken = default) => Task.FromResult(false);

        Task<bool> CheckPrjStageVisaProtectedAsync(IPrjVisaSign prjVisaSign, CancellationToken cancellationToken = default) => Task.FromResult(false);

        /// <summary>
        /// Every implementer must supply this method, since it has no body, unlike the two checks
        /// above.
        /// </summary>
        Task CopyVisaAdditionalLogicAsync(IPrjVisaSign visaFrom, IRefVisa visaTo, CancellationToken cancellationToken = default);
    }
}
