/*
 * Works out which department dispatches a user's mail, and stamps the reference send records of
 * one registry with their dispatch data. GetExpeditionDepAsync takes the parent of the user's
 * department and hands it to GetExpDueAsync, which climbs the hierarchy through the cached
 * department service until it finds the expedition flag. SendReestrAsync reads the registry's send
 * records grouped by referenced document, pairs each with the packages that hold it, and sets
 * address, delivery and send date. It never saves, so the changes stay in the context.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services;

public class ReestrNewHelperService
{
    /// <summary>
    /// The registry being processed: its IsnReestr filters every query, and its IsnDelivery is
    /// copied onto each updated record.
    /// </summary>
    private readonly IReestrNew _reestr;
    private readonly DataContextHelperService _dataContextHelper;
    private readonly IDataContext _dataContext;

    public ReestrNewHelperService(IReestrNew reestr, DataContextHelperService dataContextHelper, IDataContext dataContext)
    {
        _reestr = reestr;
        _dataContextHelper = dataContextHelper;
        _dataContext = dataContext;
    }

    public async Task<string> GetExpeditionDepAsync(IUserCl user, CancellationToken token = default)
    {
        // получаем подразделение от кого отправляем
        string depDue = string.Empty;
        if (!string.IsNullOrEmpty(user.DueDep))
        {
            string dep = (await _dataContextHelper.DepartmentCachingService.GetDepartmentAsync(user.DueDep, token)).Dep.Due;
            // The search starts at the parent, so the user's own department is never checked for
            // the flag.
            depDue = IdentityHelper.GetParentDue(dep);
        }
        // The department with the expedition flag found by the upward search is returned; when none
        // is found, or when the user has no DueDep, the fallback "0." is used.
        if (!string.IsNullOrEmpty(depDue))
        {
            string expDue = await GetExpDueAsync(depDue, token);
            if (!string.IsNullOrEmpty(expDue))
            {
                return expDue;
            }
        }

        // отправка из вышестоящего по умолчанию
        return "0.";
    }

    private async Task<string> GetExpDueAsync(string due, CancellationToken token = default)
    {
        var dep = await _dataContextHelper.DepartmentCachingService.GetDepartmentAsync(due, token);
        string parentDue = IdentityHelper.GetParentDue(dep.Dep.Due);

        // This is checked before the flag, so a department with no parent is never returned even
        // when flagged, and the climb ends there with an empty result.
        if (string.IsNullOrEmpty(parentDue))
        {
            return string.Empty;
        }

        if (dep.Dep.ExpeditionFlag == 1)
        {
            return dep.Dep.Due;
        }

        return await GetExpDueAsync(parentDue, token);
    }

    public async Task SendReestrAsync(CancellationToken token = default)
    {
        var ids = (await _dataContext.RefSends
            .Where(p => p.IsnReestr == _reestr.IsnReestr)
            .AsNoTracking()
            .ToListAsync(token))
            .Select(s => s.IsnRefDoc)
            .Distinct();

        foreach (var id in ids)
        {
            // Gives one row for each pair of a send record and a package of this registry whose
            // items reference it, so a record in no package yields no row and is neither updated
            // nor rejected.
            var list = await _dataContext.RefSends
                .Where(p => p.IsnReestr == _reestr.IsnReestr && p.IsnRefDoc == id)
                .Join(_dataContext.RefSends.Where(r => r.IsnReestr == _reestr.IsnReestr),
                    r1 => r1.IsnRefSend,
                    r2 => r2.IsnRefSend,
                    (r1, r2) => r1)
                .SelectMany(refSend => _dataContext.SendPackages
                    .Where(sp => sp.IsnReestr == _reestr.IsnReestr && sp.PackItems.Any(pi => pi.IsnRefSend == refSend.IsnRefSend))
                    .Select(sendPackage => new { RefSend = refSend, sendPackage.IsnAddress }))
                .AsNoTracking()
                .ToListAsync(token);

            foreach (var refSend in list)
            {
                if (refSend.IsnAddress != null)
                {
                    // The rows were loaded without tracking, so the entity is attached before its
                    // fields change.
                    _dataContext.EnsureTracked(refSend.RefSend);
                    refSend.RefSend.IsnAddress = refSend.IsnAddress.Value;
                    refSend.RefSend.SendDate = await _dataContextHelper.DbDateTime.UtcNowAsync(token);
                    refSend.RefSend.IsnDelivery = _reestr.IsnDelivery;
                }
                else
                {
                    // Throws at the first package without an address, and records already updated
                    // in the loop stay modified in the context.
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("BATCH_ADDRESS_N0T_FOUND", refSend.RefSend.IsnRefSend);
                }
            }
        }
    }
}
