using System.Threading.Tasks;

using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public interface IRefFileFunctionsOverride
    {
        Task<bool> CheckPrjGroupFileProtectedAsync(IPrjRc prjRc, IMiddlewareContext context);

        /// <summary>
        /// Both cards are optional and default to null, and the default body ignores them.
        /// </summary>
        Task CheckFilesSecurlevelAsync(IMiddlewareContext context, IPrjRc prjRc = null, IDocRc docRc = null) => Task.CompletedTask;
    }
}
