/*
 * Document-management check of whether the visa/signature date is protected, handed over entirely
 * to the shared data-context helper.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Поведение PrjSignFunctionsOverride в делопроизводстве.
    /// </summary>
    public class PrjSignFunctionsOverride : IPrjSignFunctionsOverride
    {
        /// <summary>
        /// Protected so that derived overrides can reuse the same helper instance supplied by the
        /// constructor.
        /// </summary>
        protected readonly DataContextHelperService DataContextHelper;

        public PrjSignFunctionsOverride(
            DataContextHelperService dataContextHelper)
        {
            DataContextHelper = dataContextHelper;
        }

        // Защищена ли ДЛ визирование?
        public async Task<bool> PrjVsDateProtectedAsync(IPrjVisaSign prjVisaSign, CancellationToken cancellationToken = default)
        {
            // The result comes straight from the helper; this class adds no rule of its own.
            return await DataContextHelper.PrjVsDateProtectedAsync(prjVisaSign, cancellationToken);
        }
    }
}
