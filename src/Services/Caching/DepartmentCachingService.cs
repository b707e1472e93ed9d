using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Caching;

/// <summary>
/// Caches a department (<see cref="Department"/>: the department and the organization it belongs
/// to) under its code. The department's id is registered as an alternate key that resolves to the
/// code.
/// </summary>
public class DepartmentCachingService
    : BaseMultiObjectAdditionalCachingService<IDataContext, IDataContextCaching, Department, string, long?>
{
    public DepartmentCachingService(BaseCachingServiceDependencies deps)
        : base(deps, _entityInterfaces)
    {
    }

    protected override string ServiceName { get; } = "Department";

    /// <summary>
    /// Loads the department; its organization is the linked organization of the department itself
    /// or of its nearest parent that has one (null when none has).
    /// </summary>
    protected override async Task<Department> GetFunc(IDataContextCaching dbContext, string due, CancellationToken cancellationToken)
    {
        var dep = await dbContext.Departments
            .Where(p => p.Due == due)
            .AsNoTracking()
            .SingleOrDefaultAsync(cancellationToken);
        if (dep == null) return null;

        var chain = new List<string>();
        for (var d = due; d != null; d = IdentityHelper.GetParentDue(d))
        {
            chain.Add(d);
        }

        var linked = await dbContext.Departments
            .Where(p => chain.Contains(p.Due) && p.DueLinkOrganiz != null)
            .Select(p => new { p.Due, p.DueLinkOrganiz })
            .ToListAsync(cancellationToken);
        var dueOrganiz = linked.OrderByDescending(p => p.Due.Length).Select(p => p.DueLinkOrganiz).FirstOrDefault();

        if (dep.IsnNode.HasValue) AddAltCacheKey(dep.IsnNode, due);

        return new Department(dep, dueOrganiz);
    }

    protected override async Task<string> GetAltFunc(IDataContextCaching dbContext, long? isnNode, CancellationToken cancellationToken)
    {
        return await dbContext.Departments
            .Where(p => p.IsnNode == isnNode)
            .Select(p => p.Due)
            .SingleOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// The department of the code; null for an empty code or one that names no department.
    /// </summary>
    public async Task<Department> GetDepartmentAsync(string due, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(due)) return null;

        return await GetOrAddAsync(due, cancellationToken);
    }

    /// <summary>
    /// The department of the id; null for a null id or one that names no department.
    /// </summary>
    public async Task<Department> GetDepartmentAsync(long? isnNode, CancellationToken cancellationToken = default)
    {
        if (!isnNode.HasValue) return null;

        return await GetOrAddAsync(isnNode, cancellationToken);
    }

    /// <summary>
    /// A change of a department row refreshes its entry, found by the row's code.
    /// </summary>
    private static readonly Dictionary<string, (string, bool)> _entityInterfaces = new()
    {
        { nameof(IDepartment), ("Due", false) },
    };
}
