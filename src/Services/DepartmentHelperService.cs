using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.DbDateTime;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using System.Threading;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;

namespace Briraria.Delo.Platform.Storage.Services;

/// <summary>
/// Resolves successor departments from DepartmentRepls records active on a given date.
/// </summary>
public class DepartmentHelperService
{
    private readonly IDataContext _dataContext;

    private readonly IDbDateTime _dbDateTime;
   
    public DepartmentHelperService(IDataContext dataContext, IDbDateTime dbDateTime)
    {
        _dataContext = dataContext;
        _dbDateTime = dbDateTime;
    }

    /// <summary>
    /// Возвращает подразделение-правопреемник для указанного подразделения, действующее в указанную дату.
    /// </summary>
    /// <param name="departmentDue">Подразделение, правопреемника которого следует найти.</param>
    /// <param name="whenActive">Дата, в которую должно быть активно подразделение-правопреемник.</param>
    /// <param name="cancellationToken">Токен отмены ,в случае, если действие запроса больше не нужен.</param>
    /// <returns>Подразделение-правопреемник или null, если оно не найдено.</returns>
    public async Task<IDepartment?> GetReplacementsAsync(string departmentDue, DateTime? whenActive = null, CancellationToken cancellationToken = default)
    {
        var queryableDepDues = new[] { departmentDue }.AsQueryable(_dataContext);

        // The database clock is read only when no date is given, so the default follows server
        // time rather than the local machine.
        var actualDepReplacements = await GetReplacementsAsync(queryableDepDues, whenActive ?? await _dbDateTime.UtcNowAsync(cancellationToken), cancellationToken);

        if (!actualDepReplacements.Any())
        {
            return null;
        }

        // Several successors may be active at once; the one with the smallest IsnNode is chosen so
        // the result does not depend on row order.
        return actualDepReplacements
                   .Select(p => p.ReplacesDepartment)
                   .OrderBy(p => p.IsnNode)
                   .First();
    }

    /// <summary>
    /// Возвращает подразделения-правопреемники для указанных подразделений, действующие в указанную дату.
    /// </summary>
    /// <param name="departmentDues">Подразделения, правопреемников которых следует найти.</param>
    /// <param name="whenActive">Дата, в которую должно быть активно подразделение-правопреемник.</param>
    /// <param name="cancellationToken">Токен отмены ,в случае, если действие запроса больше не нужен.</param>
    /// <returns>Словарь подразделений-правопреемников. Может быть пустым.</returns>
    public async Task<IDictionary<string, IDepartment>> GetReplacementsAsync(IEnumerable<string> departmentDues, DateTime? whenActive = null, CancellationToken cancellationToken = default)
    {
        // Duplicates are removed before the keys are sent as a table parameter, so each input is
        // joined once.
        var queryableDepDues = departmentDues.Distinct().AsQueryable(_dataContext);

        var actualDepReplacements = await GetReplacementsAsync(queryableDepDues, whenActive ?? await _dbDateTime.UtcNowAsync(cancellationToken), cancellationToken);

		var retValue = new Dictionary<string, IDepartment>();

        if (!actualDepReplacements.Any())
        {
            return retValue;
        }

        // Inputs with no active successor get no entry, so callers must use TryGetValue rather
        // than the indexer.
        foreach (var replaced in actualDepReplacements.Select(p => p.DueDep).Distinct())
        {
            var replacesForDepDue = actualDepReplacements
                                   .Where(p => p.DueDep == replaced).ToArray();
            if (replacesForDepDue.Any())
            {
                // Same tie-break as the single-key overload: lowest IsnNode wins, keeping both
                // overloads consistent.
                retValue.Add(replaced, replacesForDepDue
                                      .Select(p => p.ReplacesDepartment)
                                      .OrderBy(p => p.IsnNode)
                                      .First());
            }
        }

        return retValue;
    }

    private async Task<IDepartmentRepl[]> GetReplacementsAsync(IQueryable<KeyRecord<string>> queryableDepDues, DateTime whenActive, CancellationToken cancellationToken = default)
    {
        return await _dataContext.DepartmentRepls
                                 .Join(queryableDepDues,
                                       repl => repl.DueDep,
                                       key => key.Item1,
                                       (repl, key) => repl) //result selector
                                 .Where(p => p.StartDate <= whenActive.Date && p.EndDate >= whenActive.Date) // actual replace only
                                 .Include(p => p.ReplacesDepartment)
                                 .AsNoTracking()
                                 .ToArrayAsync(cancellationToken);
    }
}
