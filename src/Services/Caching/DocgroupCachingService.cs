/*
 * Caches one Docgroup per group code (Due), which GetDocgroupAsync looks up through the base
 * GetOrAddAsync. GetFunc builds each Docgroup from the group's DocgroupCl row with its parent
 * node, plus rows from four related tables filtered by the group's IsnNode. Before it returns,
 * GetFunc passes the group's IsnNode together with the code to AddAltCacheKey.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Caching
{
    public class DocgroupCachingService : BaseMultiObjectCachingService<IDataContext, IDataContextCaching, Docgroup, string>
    {
        #region Constants

        /// <summary>
        /// Each interface carries the column that links its rows to a group: DocgroupCl rows by
        /// Due, and the four child tables by IsnDocgroup, which are the same columns GetFunc
        /// filters on. Only the child tables are flagged multi-key.
        /// </summary>
        private static readonly Dictionary<string, (string AltKeyColumnName, bool IsMultiKey)> _entityInterfaces = new Dictionary<string, (string, bool)>
        {
            { nameof(IDocgroupCl), ("Due", false) },
            { nameof(IPrjDefaultValue), ("IsnDocgroup", true) },
            { nameof(IDocDefaultValue), ("IsnDocgroup", true) },
            { nameof(IArDocgroup), ("IsnDocgroup", true) },
            { nameof(IDgFileConstraint), ("IsnDocgroup", true) },
        };

        #endregion

        #region Properties

        protected override string ServiceName => "Docgroup";

        #endregion

        #region Constructors

        public DocgroupCachingService(BaseCachingServiceDependencies deps)
            : base(deps, _entityInterfaces)
        {
        }

        #endregion

        /// <summary>
        /// Every query uses AsNoTracking, so the rows placed in the cached Docgroup are not tracked
        /// by dbContext.
        /// </summary>
        protected override async Task<Docgroup> GetFunc(IDataContextCaching dbContext, string due, CancellationToken cancellationToken)
        {
            // If no group has this code, docgroupCl is null and no group is returned.
            var docgroupCl = await dbContext.DocgroupCls.Where(p => p.Due == due)
                .Include(p => p.ParentNode)
                .AsNoTracking()
                .FirstOrDefaultAsync(cancellationToken);
            if (docgroupCl == null)
            {
                return null!;
            }

            var dgFileConstraints = await dbContext.DgFileConstraints.Where(p => p.IsnDocgroup == docgroupCl.IsnNode)
                .AsNoTracking()
                .ToListAsync(cancellationToken);
            // ToDictionary throws if two constraints of the group share a Category, and the same
            // holds for a repeated DefaultId in the two default-value maps below.
            var dgFileConstraintsByCategory = dgFileConstraints.ToDictionary(p => p.Category, p => p);

            var prjDefaultValues = await dbContext.PrjDefaultValues.Where(p => p.IsnDocgroup == docgroupCl.IsnNode)
                .AsNoTracking()
                .ToListAsync(cancellationToken);
            var prjDefaultValuesById = prjDefaultValues.ToDictionary(p => p.DefaultId, p => p.Value);

            var docDefaultValues = await dbContext.DocDefaultValues.Where(p => p.IsnDocgroup == docgroupCl.IsnNode)
                .AsNoTracking()
                .ToListAsync(cancellationToken);
            var docDefaultValuesById = docDefaultValues.ToDictionary(p => p.DefaultId, p => p.Value);

            // Access rows are loaded in two queries split by the Owner of the linked ArDescript, R
            // rows and T rows, and reach Docgroup as separate lists.
            var arDocgroups = await dbContext.ArDocgroups.Where(p => p.IsnDocgroup == docgroupCl.IsnNode && p.ArDescript.Owner == "R")
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            var arDocgroupsT = await dbContext.ArDocgroups.Where(p => p.IsnDocgroup == docgroupCl.IsnNode && p.ArDescript.Owner == "T")
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            // This step is reached only after the group was found and all its data loaded, and
            // IsnNode!.Value throws if the row has no IsnNode.
            this.AddAltCacheKey(docgroupCl.IsnNode!.Value, due);

            return new Docgroup(
                docgroupCl,
                dgFileConstraintsByCategory,
                prjDefaultValuesById,
                docDefaultValuesById,
                arDocgroups,
                arDocgroupsT);
        }

        public async Task<Docgroup> GetDocgroupAsync(string due, CancellationToken cancellationToken = default)
        {
            return await this.GetOrAddAsync(due, cancellationToken);
        }
    }
}
