/*
 * One synchronous check on an IPrjVisaSign, with no default body.
 */
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public interface IPrjVisaSignFunctionsOverride
    {
        void CheckProtComment(IPrjVisaSign prjVisaSign);
    }

}
