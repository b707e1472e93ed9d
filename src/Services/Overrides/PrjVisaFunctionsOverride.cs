/*
 * Document-management visa behaviour: date protection and stage protection are answered through
 * the data-context helper and the system parameters, while copying a visa to another record does
 * nothing. Every method is virtual, so a derived override can replace any one of them.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using static Briraria.Delo.Platform.Storage.Extensions.SysParmsAndHelperExtensions;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Поведение PrjVisaFunctions в делопроизводстве.
    /// </summary>
    public class PrjVisaFunctionsOverride : IPrjVisaFunctionsOverride
    {
        protected readonly DataContextHelperService DataContextHelper;

        public PrjVisaFunctionsOverride(
            DataContextHelperService dataContextHelper)
        {
            DataContextHelper = dataContextHelper;
        }

        public virtual async Task<bool> PrjVsDateProtectedAsync(IPrjVisaSign prjVisaSign, CancellationToken cancellationToken = default)
        {
            return await DataContextHelper.PrjVsDateProtectedAsync(prjVisaSign, cancellationToken);
        }

        public virtual async Task<bool> CheckPrjStageVisaProtectedAsync(IPrjVisaSign prjVisaSign, CancellationToken cancellationToken = default)
        {
            // The system parameters and the project card are awaited in turn; the project is
            // reached through the visa record's PrjRc reference, and the system parameters decide
            // whether its stage counts as protected.
            var sysParms = await DataContextHelper.GetSysParmsAsync(cancellationToken);
            var prjRc = await DataContextHelper.GetEntityFromReferenceAsync(prjVisaSign, p => p.PrjRc, cancellationToken);

            return sysParms.CheckPrjStageVisaProtected(prjRc.PrjStage);
        }

        /// <summary>
        /// Returns a completed task, so visaTo keeps whatever values the caller set.
        /// </summary>
        public virtual Task CopyVisaAdditionalLogicAsync(IPrjVisaSign visaFrom, IRefVisa visaTo, CancellationToken cancellationToken = default)
        {
            // В делопроизводстве визы не копируются
            return Task.CompletedTask;
        }
    }
}
