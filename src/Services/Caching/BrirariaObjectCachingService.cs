/*
 * Builds and caches one BrirariaObject lookup from every row of the BrirariaObjects table, on top
 * of BaseSingleObjectCachingService. GetFunc reads the rows and indexes them by IsnBrirariaObjects
 * and by ObjectName. It then matches each object's name against the table names in the EF Core
 * relational model, so it can also index the object by the data-context interface of the mapped
 * entity type.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Caching
{
    public class BrirariaObjectCachingService : BaseSingleObjectCachingService<IDataContext, IDataContextCaching, BrirariaObject>
    {
        #region Constants

        /// <summary>
        /// The only entry names IBrirariaObject, with no alternate key column and no multi-key
        /// flag, and the constructor hands this map to the base class.
        /// </summary>
        private static readonly Dictionary<string, (string AltKeyColumnName, bool IsMultiKey)> _entityInterfaces = new Dictionary<string, (string, bool)>
        {
            { nameof(IBrirariaObject), (null!, false) },
        };

        #endregion

        #region Properties

        protected override string ServiceName => "BrirariaObject";

        #endregion

        #region Constructors

        public BrirariaObjectCachingService(BaseCachingServiceDependencies deps) 
            : base(deps, _entityInterfaces)
        {
        }

        #endregion

        protected override async Task<BrirariaObject> GetFunc(IDataContextCaching dbContext, CancellationToken cancellationToken)
        {
            var linkedResult = await dbContext.BrirariaObjects
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            // When two rows share an id, the first row read is kept, and a row whose
            // IsnBrirariaObjects is null makes .Value throw.
            var brirariaObjectsById = linkedResult.GroupBy(p => p.IsnBrirariaObjects!.Value).ToDictionary(p => p.Key, p => p.First());

            var brirariaObjectsByName = (await dbContext.BrirariaObjects
                .AsNoTracking()
                .ToListAsync(cancellationToken))
                .GroupBy(p => p.ObjectName).ToDictionary(p => p.Key, p => p.First(), StringComparer.OrdinalIgnoreCase);

            var brirariaObjectsByDataContextType = new Dictionary<Type, IBrirariaObject>();
            foreach (var brirariaObject in brirariaObjectsById.Values)
            {
                // Table names are compared ignoring case, so an ObjectName of orders matches a
                // table named Orders. Objects with no matching table, or with no interface found,
                // are left out of this map. Add throws if two objects resolve to the same
                // interface.
                var rm = dbContext.Model.GetRelationalModel()
                    .Tables.Where(p => p.Name.Equals(brirariaObject.ObjectName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (rm != null)
                {
                    var type = rm.EntityTypeMappings.First().TypeBase.ClrType.GetDataContextMainInterface();
                    if (type != null)
                    {
                        brirariaObjectsByDataContextType.Add(type, brirariaObject);
                    }
                }
            }

            return new BrirariaObject(brirariaObjectsById, brirariaObjectsByName, brirariaObjectsByDataContextType);
        }
    }
}
