/*
 * IRefSend override points: the mark-send decision, sending types, copy sending type setup and
 * export data saving.
 */
using System.Threading.Tasks;

using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Logic;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public interface IRefSendFunctionsOverride
    {
        /// <summary>
        /// Receives the current needMarkSendDoc value, so an implementation can keep it or return
        /// another value.
        /// </summary>
        bool NeedMarkSendDoc(IRefSend refSend, Docgroup docgroup, bool needMarkSendDoc);

        /// <summary>
        /// Both sending type members default to null, so no SendingType is returned unless
        /// overridden.
        /// </summary>
        SendingType? OuterSendingType(DocDefaultValues docRules) => null;

        SendingType? InnerSendingType() => null;

        void SetCopyCommonSendingType(IRefSend refSend, SendingType? sendingType);

        void SetCopyCorrectSendingType(IRefSend refSend, IMiddlewareContext context);

        Task SaveExportdataAsync(MutationEntry entry, IMiddlewareContext context);
    }
}
