using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.Storage.Caching;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Fills one project: its rows, defaults and attributes.
    /// </summary>
    public class PrjRcHelperService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IDataContext _dataContext;
        private readonly DataContextHelperService _dataContextHelper;
        private readonly DocgroupCachingService _docgroupCachingService;
        private readonly CalendarCachingService _calendarCachingService;
        private readonly IMemoryCacheService<IDataContext> _cache;
        private readonly IPrjRc _prjRc;

        public PrjRcHelperService(IServiceProvider serviceProvider, IDataContext dataContext, DataContextHelperService dataContextHelper,
            DocgroupCachingService docgroupCachingService, CalendarCachingService calendarCachingService, IMemoryCacheService<IDataContext> cache, IPrjRc prjRc)
        {
            _serviceProvider = serviceProvider;
            _dataContext = dataContext;
            _dataContextHelper = dataContextHelper;
            _docgroupCachingService = docgroupCachingService;
            _calendarCachingService = calendarCachingService;
            _cache = cache;
            _prjRc = prjRc;
        }
    }
}
