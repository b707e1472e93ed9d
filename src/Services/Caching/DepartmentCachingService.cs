using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.AppCache;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Department = Briraria.Delo.Platform.Storage.Services.Caching.Model.Department;

namespace Briraria.Delo.Platform.Storage.Services.Caching
{
    /// <summary>
    /// Departments by code, each with the code of the organization that it, or its nearest parent,
    /// is linked to.
    /// </summary>
    public class DepartmentCachingService : BaseMultiObjectCachingService<IDataContext, IDataContextCaching, Department, string>
    {
        private static readonly Dictionary<string, (string AltKeyColumnName, bool IsMultiKey)> _entityInterfaces = new()
        {
            { nameof(IDepartment), ("Due", false) },
        };

        protected override string ServiceName => "Department";

        public DepartmentCachingService(BaseCachingServiceDependencies deps)
            : base(deps, _entityInterfaces)
        {
        }

        protected override async Task<Department> GetFunc(IDataContextCaching dbContext, string due, CancellationToken cancellationToken)
        {
            var dep = await dbContext.Departments.AsNoTracking().FirstOrDefaultAsync(p => p.Due == due, cancellationToken);
            if (dep == null)
                return null;

            // The codes of the parents are the beginnings of the department's own code.
            var dueOrganiz = (await dbContext.Departments.AsNoTracking()
                    .Where(p => due.StartsWith(p.Due) && p.DueLinkOrganiz != null && p.DueLinkOrganiz != "")
                    .Select(p => new { p.Due, p.DueLinkOrganiz })
                    .ToListAsync(cancellationToken))
                .OrderByDescending(p => p.Due.Length)
                .FirstOrDefault()?.DueLinkOrganiz;
            return new Department(dep, dueOrganiz);
        }

        public Task<Department> GetDepartmentAsync(string due, CancellationToken cancellationToken = default)
            => string.IsNullOrEmpty(due) ? Task.FromResult<Department>(null) : GetOrAddAsync(due, cancellationToken);

        public async Task<Department> GetDepartmentAsync(long? isnNode, CancellationToken cancellationToken = default)
        {
            if (isnNode == null)
                return null;
            using var scope = ServiceScopeFactory.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<IDataContextCaching>();
            var due = await dbContext.Departments.Where(p => p.IsnNode == isnNode).Select(p => p.Due).FirstOrDefaultAsync(cancellationToken);
            return await GetDepartmentAsync(due, cancellationToken);
        }
    }
}
