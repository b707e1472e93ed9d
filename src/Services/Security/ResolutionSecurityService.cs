using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    /// <summary>
    /// What the user may do with one resolution of a card.
    /// </summary>
    public class ResolutionSecurityService
    {
        private readonly DataContextHelperService _dataContextHelper;
        private readonly UserRightsHelperService _userRightsHelper;
        private readonly DocRcSecurityService _docRcSecurity;
        private readonly IResolution _resolution;

        public ResolutionSecurityService(DataContextHelperService dataContextHelper, UserRightsHelperService userRightsHelper,
            DocRcSecurityService docRcSecurity, IResolution resolution)
        {
            _dataContextHelper = dataContextHelper;
            _userRightsHelper = userRightsHelper;
            _docRcSecurity = docRcSecurity;
            _resolution = resolution;
        }
    }
}
