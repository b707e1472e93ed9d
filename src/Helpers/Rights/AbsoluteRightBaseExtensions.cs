using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights.Arguments;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;

namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    /// <summary>
    /// The arguments of an absolute right and the departments the current user holds it for.
    /// </summary>
    public static class AbsoluteRightBaseExtensions
    {
        /// <summary>
        /// The value of the right's argument by its name; none, as the registered rights
        /// (AbsoluteRightDelo.Init) carry no arguments.
        /// </summary>
        public static string? GetArgumentValue(this AbsoluteRightBase right, string name) => null;

        /// <summary>
        /// The departments (not deleted) that the current user holds the right for.
        /// </summary>
        public static Task<IEnumerable<IDepartment>> GetDepartments(this AbsoluteRightBase right,
            DataContextHelperService dbHelper, CancellationToken cancellationToken = default)
            => dbHelper.GetDepartmentsForRightAsync(right, cancellationToken);

        /// <summary>
        /// The departments that the current user holds the right for, narrowed to the filter's
        /// department and to the executors named.
        /// </summary>
        public static async Task<IEnumerable<IDepartment>> GetDepartments(this AbsoluteRightBase right,
            DepartmentFilter departmentFilter, ExecutorFilter executorFilter,
            DataContextHelperService dbHelper, CancellationToken cancellationToken = default)
        {
            var departments = await dbHelper.GetDepartmentsForRightAsync(right, cancellationToken);
            return departments
                .Where(p => departmentFilter?.Id == null || p.IsnNode == departmentFilter.Id)
                .Where(p => executorFilter?.ExecutorIds == null || executorFilter.ExecutorIds.Contains(p.Due))
                .ToList();
        }
    }
}
