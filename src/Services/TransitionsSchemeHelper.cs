using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Moves a project draft along its process: to the stage that the transport argument names.
    /// </summary>
    public class TransitionsSchemeHelper
    {
        private readonly IDataContext _dataContext;
        private readonly IServiceProvider _serviceProvider;

        public TransitionsSchemeHelper(IDataContext dataContext, IServiceProvider serviceProvider)
        {
            _dataContext = dataContext;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Without an argument, or one that names no stage, the draft stays where it is; otherwise
        /// it takes the stage and is saved through the given mutation context.
        /// </summary>
        public async Task TransportAsync(IPrjRc prjRc, TransferProcessTransportCustomStorageArg argument, MutationContext context,
            CancellationToken cancellationToken = default)
        {
            if (argument?.PrjStage == null || argument.PrjStage == prjRc.PrjStage)
                return;
            _dataContext.EnsureTracked(prjRc);
            prjRc.PrjStage = argument.PrjStage;
            await _dataContext.SaveChangesAsync(_serviceProvider, context);
        }
    }
}
