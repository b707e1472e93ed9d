/*
 * Implements file-related override checks: one decides whether a project's docgroup falls under a
 * configured list of protected groups, and the security-level check does nothing.
 */
using System.Linq;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Overrides;

internal class RefFileFunctionsOverrideDelo : IRefFileFunctionsOverride
{
    private readonly DataContextHelperService _dataContextHelper;
    public RefFileFunctionsOverrideDelo(DataContextHelperService dataContextHelper)
    {
        _dataContextHelper = dataContextHelper;
    }

    /// <summary>
    /// The setting counts only when it is not null and greater than zero; in that case it is used
    /// as the key of a user list. The result is true only if that list exists and some item's Due
    /// is a prefix of the project's DueDocgroup. With no positive setting, the method returns true.
    /// </summary>
    public async Task<bool> CheckPrjGroupFileProtectedAsync(IPrjRc prjRc, IMiddlewareContext context)
    {
        var sysParms = await _dataContextHelper.GetSysParmsAsync(context.CancellationToken);
        if(sysParms.PrjGroupFileProtected() is { } idList and > 0)
        {
            var docgroupList = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IUserLists>(idList, context.CancellationToken);
            // IsnList is read with .Value, so a found list without that value throws
            // InvalidOperationException.
            return docgroupList is not null && (
                   await _dataContextHelper.GetDocgroupListItemsAsync(
                       docgroupList.IsnList!.Value, context.CancellationToken))!.Any(dg => prjRc.DueDocgroup.StartsWith(dg.Due));
        }

        return true;
    }

    public Task CheckFilesSecurlevelAsync(IMiddlewareContext context, IPrjRc? prjRc = null, IDocRc? docRc = null)
    {
        return Task.CompletedTask;
    }
}
