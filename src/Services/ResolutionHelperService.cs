/*
 * Holds the data-context helper, the registration card and the resolution of that card, all
 * received through the constructor and kept for the service's work on that one resolution.
 */
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Fills one resolution of a card.
    /// </summary>
    public class ResolutionHelperService
    {
        private readonly DataContextHelperService _dataContextHelper;
        private readonly IDocRc _docRc;
        private readonly IResolution _resolution;

        public ResolutionHelperService(DataContextHelperService dataContextHelper, IDocRc docRc, IResolution resolution)
        {
            _dataContextHelper = dataContextHelper;
            _docRc = docRc;
            _resolution = resolution;
        }
    }
}
