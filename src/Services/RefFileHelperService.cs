using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Fills one file of a record: its access list and signatures.
    /// </summary>
    public class RefFileHelperService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IDataContext _dataContext;
        private readonly DataContextHelperService _dataContextHelper;
        private readonly IRefFile _refFile;

        public RefFileHelperService(IServiceProvider serviceProvider, IDataContext dataContext, DataContextHelperService dataContextHelper, IRefFile refFile)
        {
            _serviceProvider = serviceProvider;
            _dataContext = dataContext;
            _dataContextHelper = dataContextHelper;
            _refFile = refFile;
        }
    }
}
