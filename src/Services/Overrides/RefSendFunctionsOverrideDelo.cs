/*
 * Pass-through and no-op send overrides: the mark flag comes back unchanged, both sending-type
 * lookups return null, and the common copy setter assigns the given type. The correction and
 * export hooks do nothing.
 */
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Logic;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Overrides;

internal class RefSendFunctionsOverrideDelo : IRefSendFunctionsOverride
{
    public bool NeedMarkSendDoc(IRefSend refSend, Docgroup docgroup, bool needMarkSendDoc)
    {
        return needMarkSendDoc;
    }

    public SendingType? OuterSendingType(DocDefaultValues docRules)
    {
        return null;
    }

    public SendingType? InnerSendingType()
    {
        return null;
    }
    
    /// <summary>
    /// Assigns the given type directly; passing null clears SendingType on refSend.
    /// </summary>
    public void SetCopyCommonSendingType(IRefSend refSend, SendingType? sendingType)
    {
        refSend.SendingType = sendingType;
    }

    public void SetCopyCorrectSendingType(IRefSend refSend, IMiddlewareContext context)
    {}

    public Task SaveExportdataAsync(MutationEntry entry, IMiddlewareContext context)
    {
        return Task.CompletedTask;
    }
}
