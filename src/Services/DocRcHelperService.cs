using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.AppCache;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.Storage.Caching;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Fills one registration card: its rows, defaults and attributes.
    /// </summary>
    public class DocRcHelperService
    {
        private readonly IDataContext _dataContext;
        private readonly DataContextHelperService _dataContextHelper;
        private readonly DocgroupCachingService _docgroupCachingService;
        private readonly IMemoryCacheService<IDataContext> _cache;
        private readonly DbModelCachingService<IDataContext> _dbModelCachingService;
        private readonly IServiceProvider _serviceProvider;
        private readonly IDbDateTime _dbDateTime;
        private readonly IDocRc _docRc;

        public DocRcHelperService(IDataContext dataContext, DataContextHelperService dataContextHelper, DocgroupCachingService docgroupCachingService,
            IMemoryCacheService<IDataContext> cache, DbModelCachingService<IDataContext> dbModelCachingService, IServiceProvider serviceProvider,
            IDbDateTime dbDateTime, IDocRc docRc)
        {
            _dataContext = dataContext;
            _dataContextHelper = dataContextHelper;
            _docgroupCachingService = docgroupCachingService;
            _cache = cache;
            _dbModelCachingService = dbModelCachingService;
            _serviceProvider = serviceProvider;
            _dbDateTime = dbDateTime;
            _docRc = docRc;
        }
    }
}
