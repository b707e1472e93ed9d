using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Overrides;
using Briraria.Platform.DbDateTime;

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    /// <summary>
    /// What the user may do with one registration card.
    /// </summary>
    public class DocRcSecurityService
    {
        private readonly IDataContext _dataContext;
        private readonly DataContextHelperService _dataContextHelper;
        private readonly IDocRcSecurityServiceOverride _override;
        private readonly UserRightsHelperService _userRightsHelper;
        private readonly IDbDateTime _dbDateTime;
        private readonly IDocRc _docRc;

        public DocRcSecurityService(IDataContext dataContext, DataContextHelperService dataContextHelper, IDocRcSecurityServiceOverride securityServiceOverride,
            UserRightsHelperService userRightsHelper, IDbDateTime dbDateTime, IDocRc docRc)
        {
            _dataContext = dataContext;
            _dataContextHelper = dataContextHelper;
            _override = securityServiceOverride;
            _userRightsHelper = userRightsHelper;
            _dbDateTime = dbDateTime;
            _docRc = docRc;
        }
    }
}
