/*
 * Supports building document numbers from templates. It holds the data context, helper service and
 * cache for derived classes, and collects messages for template parts that could not be filled.
 * Static helpers spot template tokens, zero-pad the numeric runs of a free number so text sorting
 * follows numeric order, and take an order number from its trailing digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Caching;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services;

public abstract class NumcreationBase
{
    protected readonly IDataContext DataContext;
    protected readonly DataContextHelperService DataContextHelper;
    protected readonly IMemoryCacheService<IDataContext> Cache;
    public List<string> Unresolved = new List<string>();

    public NumcreationBase(IDataContext dataContext, DataContextHelperService dataContextHelper, IMemoryCacheService<IDataContext> cache)
    {
        this.DataContext = dataContext;
        this.DataContextHelper = dataContextHelper;
        this.Cache = cache;
    }

    /// <summary>
    /// Records the message in Unresolved and returns an empty string, so the caller puts nothing
    /// into the number for that part.
    /// </summary>
    protected string UnresolvedResult(string message)
    {
        this.Unresolved.Add(message);
        return string.Empty;
    }

    /// <summary>
    /// Non-numeric input comes back unchanged. Numeric input is left-padded and then cut to its
    /// last length characters: "42", '0', 5 gives "00042"; "1234567", '0', 5 gives "34567".
    /// </summary>
    public static string ReplicateNum(string s, char chr, int length)
    {
        int num;
        if (!int.TryParse(s, out num))
            return s;
        string str = new string(chr, length) + s;
        return str.Substring(str.Length - length);
    }

    public static string GetFreeNumSort(string s)
    {
        if (string.IsNullOrEmpty(s))
            return s;
        // The capture group keeps the separators in the split, so "A12-3" becomes "", "A", "12",
        // "-", "3" and joins back as "A0000000012-0000000003".
        return string.Join("", NumcreationBase.ParseFreeNumSort.Split(s).Select<string>(ReplicateNum, '0', 10));
    }

    public static bool UseOrderNum(string template)
    {
        if (string.IsNullOrEmpty(template))
            return false;
        return template.Contains("{2}") || template.Contains("{@2}") || template.Contains("{E}");
    }

    public static bool UseOrgNum(string template)
    {
        if (template == null)
            return false;
        return template.Contains("{E}");
    }

    public static bool UseDosNum(string template)
    {
        if (template == null)
            return false;
        return template.Contains("{N}");
    }

    public static int CalcOrderNum(string freeNum)
    {
        Match match = NumcreationBase.FreeNum.Match(freeNum);
        if (!match.Success)
            return -99999;
        // Returns -99999 when there are no trailing digits, more than 8 of them, or they are all
        // zero. For example, "A-0015" gives 15.
        return match.Length > 8 || Convert.ToInt32(match.Value) == 0 ? -99999 : Convert.ToInt32(match.Value);
    }

    public async Task<string> GetDepartmentIndexAsync(
      IDepartment department,
      CancellationToken cancellationToken = default (CancellationToken))
    {
        if (!department.IsnHighNode.HasValue && string.IsNullOrEmpty(department.DepartmentIndex))
            return string.Empty;
        IDepartment departmentAsync = department;
        // Climbs ParentNode links until a department has its own index or IsnHighNode is null or
        // 0. It returns that department's index, which can still be empty.
        while (string.IsNullOrEmpty(departmentAsync.DepartmentIndex) && departmentAsync.IsnHighNode.GetValueOrDefault() != 0L)
        {
            departmentAsync = await this.DataContextHelper.GetEntityFromReferenceAsync<IDepartment, IDepartment>(departmentAsync, p => p.ParentNode, cancellationToken);
        }
        return departmentAsync.DepartmentIndex;
    }

    public static readonly Regex ParseFreeNumSort = new Regex("([^0-9]+)", RegexOptions.Compiled);
    public static readonly Regex ParseFreeNum = new Regex("({[^{}]*})", RegexOptions.Compiled);
    public static readonly Regex FreeNum = new Regex("\\d+$", RegexOptions.Compiled);
}
