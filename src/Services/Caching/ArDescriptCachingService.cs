/*
 * Builds one cached ArDescript snapshot. GetFunc reads every ArDescript row and every ArValueList
 * row that has an IsnArDescript. It attaches each group of value lists to its descriptor, then
 * indexes the descriptors both by IsnArDescript and by Owner.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.AppCache;
using Briraria.Delo.Platform.Storage.Model;
using System.Threading;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services.Caching
{
    /// <summary>
    /// Сервис для получения и кеширования записей IArDescript
    /// Перезагружается при изменениях в таблице ArDescript и в таблице ArValueList
    /// </summary>
    public class ArDescriptCachingService : BaseSingleObjectCachingService<IDataContext, IDataContextCaching, ArDescript>
    {
        protected override string ServiceName => nameof(ArDescript);

        /// <summary>
        /// Keyed by interface type name. Both entries carry a null factory and registerInterface
        /// set to false. The table is static, so every instance passes the same one to the base
        /// constructor.
        /// </summary>
        private static readonly Dictionary<string, (string? factory, bool registerInterface)> _entityInterfaces =
            new Dictionary<string, (string? factory, bool registerInterface)>
            {
                { typeof(IArDescript).Name, (null, false) },
                { typeof(IArValueList).Name, (null, false) },
            };

        public ArDescriptCachingService(BaseCachingServiceDependencies deps) : base(deps, _entityInterfaces)
        {
        }

        protected override async Task<ArDescript> GetFunc(IDataContextCaching dbContext, CancellationToken cancellationToken)
        {
            var types = await dbContext.ArDescripts
                .AsNoTracking()
                .ToListAsync(cancellationToken);
            
            // Value lists are fetched in one query and grouped in memory, so all descriptors get
            // their lists with two database round trips. Rows with a null IsnArDescript are
            // dropped and never attached.
            var valueListsDict = (await dbContext.ArValueLists
                .AsNoTracking()
                .Where(p => p.IsnArDescript != null)
                .ToListAsync(cancellationToken))
                .GroupBy(p => p.IsnArDescript!.Value)
                .ToDictionary(p => p.Key, p => p.ToList());

            foreach (var type in types)
            {
                // A descriptor with no matching group keeps whatever ArValueLists it was
                // materialized with.
                if (valueListsDict.TryGetValue(type.IsnArDescript!.Value, out var valueLists))
                {
                    type.ArValueLists = valueLists;
                }
            }

            // If two descriptors share an IsnArDescript, only the first in query order is kept in
            // this index, while both still appear in the Owner index.
            var typesDictByIsn = types.GroupBy(p => p.IsnArDescript!.Value)
                .ToDictionary(p => p.Key, p => p.First());

            // Each owner's list keeps the descriptors in query order and is exposed as read-only.
            var typesDictByOwner = types.GroupBy(p => p.Owner)
                .ToDictionary(p => p.Key, p => p.ToList() as IReadOnlyList<IArDescript>);

            return new ArDescript(typesDictByIsn, typesDictByOwner);
        }
    }
}
