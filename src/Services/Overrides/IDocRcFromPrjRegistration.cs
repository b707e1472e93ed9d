/*
 * A step given an IDocRc, the IPrjRc it is registered from, and the middleware context; it has no
 * default body.
 */
using System.Threading.Tasks;

using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public interface IDocRcFromPrjRegistration
    {
        Task ProcessAsync(IDocRc docRc, IPrjRc prjRc, IMiddlewareContext context);
    }
}
