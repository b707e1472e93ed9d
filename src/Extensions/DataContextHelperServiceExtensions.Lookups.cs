/*
 * Read-only lookup helpers for DataContextHelperService that query its DataContext through Entity
 * Framework Core. Each method stands alone: it filters or joins entity sets and awaits the query
 * with the caller's cancellation token. Some methods then finish in memory, either by loading rows
 * one at a time or by mapping values through a service taken from the helper's ServiceProvider.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Briraria.Delo.Platform.Storage.Extensions
{
	public static partial class DataContextHelperServiceExtensions
	{
		public static async Task<List<IDocTemplates>> GetDocTemplates(this DataContextHelperService dbHelper, string categoryName, string due,
			bool isResource, CancellationToken cancellationToken)
		{
			// A null due falls back to "0." so the prefix match below still has a value to test.
			var dueFilter = due ?? "0.";
			// The Like has its arguments reversed, so a template matches when its DepartmentDue is
			// a prefix of the filter; due "0.1.2." matches "0.1." and "0.1.2.".
			var query = dbHelper.DataContext.DocTemplates.AsNoTracking()
				.Where(x => x.Category == categoryName)
				.Where(x => EF.Functions.Like(dueFilter, x.DepartmentDue + "%"));
			var kindQuery = isResource
				? query.Where(x => x.KindTemplate != 0)
				: query.Where(x => x.KindTemplate == 0);
			// For each template name the largest DepartmentDue wins, which among matching prefixes
			// is the longest, so "0.1.2." beats "0.1.".
			var templates = await kindQuery
				.GroupBy(x => x.NameTemplate, (_, g) => g.OrderByDescending(x => x.DepartmentDue).First())
				.ToListAsync(cancellationToken);
			return templates;
		}
		public static async Task<long> GetIndexNextExtProt(this DataContextHelperService dbHelper,
			int? maxCount,
			CancellationToken cancellationToken = default(CancellationToken))
		{
			// With a positive cap, counting stops after maxCount + 1 rows; maxCount 5 gives at
			// most 6.
			if ((maxCount ?? 0) > 0)
			{
				var max = maxCount.Value + 1;

				return await dbHelper.DataContext.ExtProts.Select(p => new { i = 1 })
					.Take(max)
					.CountAsync(cancellationToken);
			}
			return await dbHelper.DataContext.ExtProts.CountAsync(cancellationToken);
		}
		public static async Task<List<IPrjRc>> GetSvModPrjRcAssosiatedWith(this DataContextHelperService dbHelper, IDocRc docRc, CancellationToken cancellationToken)
		{
			var prjRcList = new List<IPrjRc>();
			var refLinks = await (from p in dbHelper.DataContext.RefLinks
								  where p.IsnRefDoc == docRc.IsnDoc &&
								  p.KindLinkedDoc == 7L &&
								  p.LinkCl.LinkDir == 1 &&
								  p.LinkCl.LinkType == LinkType.LT_KIND_LINKS
								  select p).AsNoTracking().ToListAsync(cancellationToken);
			foreach (var refLink in refLinks)
			{
				// Each linked record is loaded by its own query.
				var prjRc = await dbHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(refLink.IsnLinkedDoc, cancellationToken);
				// Only stage 9 records are kept, and Contains stops one from being added twice.
				if (prjRc.PrjStage == 9 && !prjRcList.Contains(prjRc))
				{
					prjRcList.Add(prjRc);
				}
			}
			return prjRcList;
		}
		public async static Task<IEnumerable<IRefFileNameResult>> GetRefFileNamesAsync(this DataContextHelperService dbHelper,
			IEnumerable<long> isnRefFiles, CancellationToken cancellationToken = default)
		{
			var keys = isnRefFiles.Select(i => new KeyRecord<long>(i)).ToArray();
			// Ids that match no RefFiles row produce no result.
			var isnRefFileTypes = await dbHelper.DataContext.RefFiles.Join(
					   dbHelper.DataContext.AsQueryable(keys),
					   r => r.IsnRefFile,
					   s => s.Item1,
					   (r, s) => r
			   )
			   .Select(p => new
			   {
				   p.IsnRefFile,
				   p.RefFileType
			   })
			   .ToListAsync(cancellationToken);

			var refFileTypeMap = dbHelper.ServiceProvider.GetRequiredService<RefFileTypeMap>();
			// The Select is lazy, so each enumeration of the result repeats the type-name lookups.
			return isnRefFileTypes.Select(p => new RefFileNameResult(p.IsnRefFile, refFileTypeMap.GetRefFileTypeName(p.RefFileType)));
		}
	}
}
