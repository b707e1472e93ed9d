using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    /// <summary>
    /// What the user may do with one project.
    /// </summary>
    public class PrjRcSecurityService
    {
        private readonly DataContextHelperService _dataContextHelper;
        private readonly UserRightsHelperService _userRightsHelper;
        private readonly SysParmsCachingService _sysParmsCachingService;
        private readonly IPrjRc _prjRc;

        public PrjRcSecurityService(DataContextHelperService dataContextHelper, UserRightsHelperService userRightsHelper,
            SysParmsCachingService sysParmsCachingService, IPrjRc prjRc)
        {
            _dataContextHelper = dataContextHelper;
            _userRightsHelper = userRightsHelper;
            _sysParmsCachingService = sysParmsCachingService;
            _prjRc = prjRc;
        }
    }
}
