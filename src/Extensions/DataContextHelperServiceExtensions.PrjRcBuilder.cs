using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Extensions;

/// <summary>
/// Reads that the project builder needs.
/// </summary>
public static class DataContextHelperServiceExtensionsPrjRcBuilder
{
    /// <summary>
    /// The departments (not deleted) that the current user holds the right for, in the order of
    /// their codes; none when the user has no departments for it.
    /// </summary>
    public static async Task<IEnumerable<IDepartment>> GetDepartmentsForRightAsync(this DataContextHelperService dataContextHelper,
        AbsoluteRightBase right, CancellationToken cancellationToken = default)
    {
        if (dataContextHelper.User?.UserDepsByFuncNum == null
            || !dataContextHelper.User.UserDepsByFuncNum.TryGetValue((long)right, out var userDeps))
        {
            return [];
        }

        var dues = userDeps.Select(p => p.Due).ToList();
        return await dataContextHelper.DataContext.Departments.AsNoTracking()
            .Where(p => dues.Contains(p.Due) && (p.Deleted == null || p.Deleted == 0))
            .OrderBy(p => p.Due)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The value of a field of the entity by name, and whether the entity has that field.
    /// </summary>
    public static bool TryGetValue<T>(this DataContextHelperService dataContextHelper, IKeyedEntity entity, string name, out T value)
    {
        value = default;
        if (entity == null || entity.GetType().GetProperty(name) == null)
        {
            return false;
        }

        value = dataContextHelper.GetValueOrDefault<T>(entity, name);
        return true;
    }
}
