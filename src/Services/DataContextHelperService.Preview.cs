using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// What the preview documents (stamps, clean copies) ask of the data.
    /// </summary>
    public partial class DataContextHelperService
    {
        /// <summary>
        /// The department row of the code (as the department cache holds it, untracked); null for
        /// an empty code or one that names no department. The stamp loader takes a parent
        /// department's stamp by this row's name.
        /// </summary>
        public async Task<IDepartment> GetDepartmentLinkFromDepartmentAsync(string due, CancellationToken cancellationToken = default)
            => (await DepartmentCachingService.GetDepartmentAsync(due, cancellationToken))?.Dep;
    }
}
