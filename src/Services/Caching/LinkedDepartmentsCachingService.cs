/*
 * Caches a single LinkedDepartments object built from the departments whose DueLinkOrganiz begins
 * with "0.", each loaded together with its LinkOrganizCl. The base caching service does the
 * caching, and this class supplies its service name, the interface map passed to the base
 * constructor, and GetFunc, which builds the value from a caching data context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;

namespace Briraria.Delo.Platform.Storage.Services.Caching
{
    public class LinkedDepartmentsCachingService : BaseSingleObjectCachingService<IDataContext, IDataContextCaching, LinkedDepartments>
    {
        public LinkedDepartmentsCachingService(BaseCachingServiceDependencies deps)
                : base(deps, _entityInterfaces)
        {
        }

        protected override string ServiceName => "LinkedDepartments";

        /// <summary>
        /// Static, so it is already initialized when the constructor hands it to the base. Both
        /// entries are keyed by interface name and pair a null entity type name with AggregateRoot
        /// set to false.
        /// </summary>
        private static readonly Dictionary<string, (string EntityTypeName, bool AggregateRoot)> _entityInterfaces = new()
                                                                                                                    {
                                                                                                                            {
                                                                                                                                    nameof(IDepartment),
                                                                                                                                    (null, false)
                                                                                                                            },
                                                                                                                            {
                                                                                                                                    nameof(IOrganizCl),
                                                                                                                                    (null, false)
                                                                                                                            },
                                                                                                                    };

        protected override async Task<LinkedDepartments> GetFunc(IDataContextCaching dbContext, CancellationToken cancellationToken)
        {
            // The LIKE pattern "0.%" keeps only values that start with "0.", so "0.15" matches
            // while "10.1" does not. Include loads LinkOrganizCl in the same query, and
            // AsNoTracking leaves the results untracked by the context.
            var departments = await dbContext.Departments.Where(p => EF.Functions.Like(p.DueLinkOrganiz, "0.%")).Include(p => p.LinkOrganizCl)
                                             .AsNoTracking().ToListAsync(cancellationToken);

            return new LinkedDepartments(departments);
        }
    }
}
