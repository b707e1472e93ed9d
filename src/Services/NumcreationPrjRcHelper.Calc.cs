/*
 * Builds a project card's number from its document group's template. The template is split into
 * pieces, each piece is turned into text from the card, the group, the department or cached
 * tables, and the texts are joined in order. Pieces that cannot be filled are passed through
 * UnresolvedResult. The shared Unresolved collection is cleared at the start of each calculation.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage.Caching;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services;

public class NumcreationPrjRcHelperService : NumcreationBase
{
    public NumcreationPrjRcHelperService(IDataContext dataContext, DataContextHelperService dataContextHelper, IMemoryCacheService<IDataContext> cache)
        : base(dataContext, dataContextHelper, cache)
    {
    }

    #region Autocode


    /// <summary>
    /// Расчет свободного номера
    /// </summary>
    public async Task<string?> CalcFreeNumAsync(IPrjRc prjRc, IDocgroupCl docgroupCl, IDepartment? department, CancellationToken cancellationToken = default)
    {
        // A null or empty template returns that same value, and Unresolved is left untouched.
        if (string.IsNullOrEmpty(docgroupCl.PrjShablon))
        {
            return docgroupCl.PrjShablon;
        }

        Unresolved.Clear();

        IEnumerable<string> templateItems = ParseFreeNum.Split(docgroupCl.PrjShablon!);

        // Pieces are resolved in template order; string.Join treats a null result as empty text.
        var templateResult = await templateItems.SelectAsync(CalcTemplateItemAsync, prjRc, docgroupCl, department, cancellationToken).ToListAsync(cancellationToken);

        string freeNum = string.Join("", templateResult);
        return freeNum;
    }

    private async Task<string?> CalcTemplateItemAsync(string s, IPrjRc prjRc, IDocgroupCl docgroupCl, IDepartment? department, CancellationToken cancellationToken = default)
    {
        // Each piece matched by a case returns directly; any other piece falls through to the
        // default template handling below.
        switch (s)
        {
            case "{@}":
                if (String.IsNullOrEmpty(prjRc.FreeNum))
                {
                    return UnresolvedResult(Resources.PrjRc_FreeNum_name);
                }
                return prjRc.FreeNum;
            case "{@2}":
                // Zero counts as a missing order number here. With OrderNum 12 and no FreeNum,
                // "{@2}" yields "12"; with FreeNum "12-a" it yields "12-a".
                if (prjRc.OrderNum == null || prjRc.OrderNum == 0 )
                {
                    return UnresolvedResult(Resources.PrjRc_OrderNum_name);
                }
                if (String.IsNullOrEmpty(prjRc.FreeNum))
                {
                    return prjRc.OrderNum.ToString();
                }
                return prjRc.FreeNum;
            case "{1}":
                return docgroupCl.DocgroupIndex;
            case "{2}":
            case "{E}":
                if (prjRc.OrderNum == null || prjRc.OrderNum == 0)
                {
                    return UnresolvedResult(Resources.PrjRc_OrderNum_name);
                }
                return prjRc.OrderNum.ToString();
            case "{5}":
                return await GetDepartmentIndexAsync(department,  cancellationToken);
            case "{7}":
                var cache = await Cache.GetOrCreateTableAsync<ISecurityCl>(cancellationToken);
                // Takes the first security classifier entry whose level equals the card's, or null
                // when none matches.
                return cache.Where(p => p.Securlevel == prjRc.Securlevel).Select(p => p.SecIndex).FirstOrDefault();
            case "{F}":
                var curDept = await DataContextHelper.GetLinkedOrganizDepForCurrentCardAsync(cancellationToken);
                if ( curDept == null)
                    return UnresolvedResult(Resources.DepartmentCurrentCardDep);
                return curDept.DepartmentIndex;
        }

        // Runs before the fallback for every unmatched piece; its return value is not used.
        await DataContextHelper.GetSysParmsAsync(cancellationToken);

        return DataContextHelper.PrjRcFunctions.NumcreationDefaultTemplateItem(s, prjRc);

    }

    #endregion
}
