/*
 * Loads every file category and every category-to-docgroup link into one FileCategory snapshot.
 * The base caching service calls GetFunc to build a fresh value, and drops that value when an
 * entity named in the constructor's map changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;

namespace Briraria.Delo.Platform.Storage.Services.Caching
{
    public class FileCategoryCachingService : BaseSingleObjectCachingService<IDataContext, IDataContextCaching, FileCategory>
    {
		public FileCategoryCachingService(BaseCachingServiceDependencies deps) : base(deps, _entityInterfaces) { }

		/// <summary>
		/// Changes to file categories or their docgroup links drop this cached snapshot; "new" hides the base
		/// field, so the base only sees this map through the constructor.
		/// </summary>
		private new static readonly Dictionary<string, (string keyField, bool global)> _entityInterfaces =
								new Dictionary<string, (string keyField, bool global)>
								{
									{ typeof(IFileCategoryCl).Name, (null, false) },
									{ typeof(IDgFileCategory).Name, (null, false) }
								};

        protected override string ServiceName => nameof(FileCategory);
		/// <summary>
		/// The two reads run one after the other and are untracked. The second keeps only the
		/// category key and the linked docgroup's Due.
		/// </summary>
		protected override async Task<FileCategory> GetFunc(IDataContextCaching dbContext, CancellationToken cancellationToken)
		{
			var libraries = await dbContext.FileCategoryCls.AsNoTracking().ToListAsync(cancellationToken);

			var docgroups = await dbContext.DgFileCategory.AsNoTracking().Select(p => new
			{
				IsnFileCategory = p.IsnFileCategory,
				Due = p.DocgroupCl.Due
			}).ToListAsync(cancellationToken);

			// Groups links by category key: links (5,"A"), (5,"B") and (7,"C") give {5: ["A","B"],
			// 7: ["C"]}. Categories with no link get no entry, and a link with a null key makes
			// .Value throw.
			var docgoupData = docgroups.GroupBy(p => p.IsnFileCategory).ToDictionary(p => p.Key.Value, p => (IReadOnlyList<string>)p.Select(s => s.Due).ToList());
            return new FileCategory(libraries, docgoupData);
		}
	}
}
