/*
 * IDocRc override points: access mode check, builder setup from a linked card and Docgroup,
 * journals with BuildDocRcArgs, template items and mark-send. None has a default body.
 */
using System.Threading.Tasks;

using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public interface IDocRcFunctionsOverride
    {
        Task CheckAccessModeChangedAsync(IDocRc docRc, IMiddlewareContext context);

        void SetSpecimenAndEDocumentBuilder(IDocRc docRc, IDocRc linkedDocRc, Docgroup docgroup);

        Task AppendJournalsBuilderAsync(IDocRc docRc, IDocRc linkedDocRc, BuildDocRcArgs regParams, IMiddlewareContext context);

        /// <summary>
        /// Takes a template item string and the card, and returns the string for that item.
        /// </summary>
        string NumcreationDefaultTemplateItem(string s, IDocRc docRc);

        Task<bool> CanMarkSendAsync(IDocRc docRc, IMiddlewareContext context);
    }
}
