/*
 * Restricts queries over reference files, their access rows and their IRefFileEds rows to what the
 * current user may read. CheckRightsAsync picks a filter by a numeric file type from 1 to 10 and
 * rewrites context.Source inside paging. Depending on the type, a row is matched through a
 * per-user read view, a project rights expression or a technical right. PassWhenLinked and
 * GetRefFileTypeFromLinked look at which entity the query is linked to: the first lets such
 * queries through, and the second derives type 8 for user audit links. The caching service is used
 * only to build the project search expression.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

public class RefFileQueryRightsCheckerDelo : IRefFileQueryRightsChecker
{
	private readonly IDataContext _dataContext;
	private readonly SysParmsCachingService _sysParmsCachingService;
	public RefFileQueryRightsCheckerDelo(IDataContext dataContext, SysParmsCachingService sysParmsCachingService)
	{
		_dataContext = dataContext;
		_sysParmsCachingService = sysParmsCachingService;
	}

	/// <summary>
	/// Returns true as soon as the query is linked to any one of the six listed entity types,
	/// otherwise false.
	/// </summary>
	public bool PassWhenLinked<T>(QueryContext<T> context)
	{
		if (context.IsLinked<IPrjRc>() ||
		    context.IsLinked<IPrjVisaSign>() ||
		    context.IsLinked<IDocRc>() ||
		    context.IsLinked<IResolution>() ||
		    context.IsLinked<IReply>() ||
		    context.IsLinked<IBufMessage>())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Yields 8 for a query linked to IUserAudit, which CheckRightsAsync handles as the
	/// technical-right case. Otherwise it yields 0, which lies outside the 1 to 10 range
	/// CheckRightsAsync accepts.
	/// </summary>
	public long GetRefFileTypeFromLinked<T>(QueryContext<T> context)
	{
		if (context.IsLinked<IUserAudit>())
		{
			return 8L;
		}
		return 0L;
	}

	/// <summary>
	/// Returns false without touching the query when refFileType is outside 1 to 10, and otherwise
	/// true once that type's filter has been applied. The result tells whether the type was
	/// recognised, not whether any rows remain. Outside case 8, a source that is none of IRefFile,
	/// IRefFileAccess or IRefFileEds passes through unchanged.
	/// </summary>
	public async Task<bool> CheckRightsAsync<T>(QueryContext<T> context, long refFileType)
	{
		var user = context.GetDeloContext().User;
		if ((1 > refFileType || refFileType > 10))
		{
			return false;
		}
		switch (refFileType)
		{
			case 1:
				if (context.Source is IQueryable<IRefFile> refFile)
				{
					// Each filter is applied inside paging so that page counts reflect only the
					// rows the user may read. A file of a restricting access mode is read only by
					// the departments and cards of its access list (the file's own read rule).
					var dues = user.UserCardsByDue.Keys.Append(user.UserCl.DueDep).ToList();
					// dues holds the department of each of the user's cards plus the user's own
					// department, so cards in two departments give a three-entry list. The
					// document read view must also hold a row for this user and the file's
					// IsnRefDoc.
					context.Source = refFile.ModifyQueryInsidePaging(refFile => refFile
						.Where(p => _dataContext.DocRcReadViews.Any(v => v.IsnLclassif == user.UserId && v.IsnDoc == p.IsnRefDoc))
						.Where(p => p.AccessMode == null || p.AccessMode <= FileAccessMode.All || p.RefFileAccesses.Any(a => dues.Contains(a.DueDep)))) as IQueryable<T>;
				}
				else if (context.Source is IQueryable<IRefFileAccess> child)
				{
					// Access rows are kept by an inner join to the readable files that returns the
					// access row itself, so rows of unreadable files drop out.
					context.Source =
						child.ModifyQueryInsidePaging(child => child.Join(_dataContext.RefFiles.Where(p =>
							_dataContext.DocRcReadViews.Any(v => v.IsnLclassif == user.UserId && v.IsnDoc == p.IsnRefDoc)),
							x => x.IsnRefFile, r => r.IsnRefFile, (x, r) => x)) as IQueryable<T>;
				}
				else if (context.Source is IQueryable<IRefFileEds> rf)
				{
					// Same join as for access rows, applied to IRefFileEds rows.
					context.Source =
						rf.ModifyQueryInsidePaging(rf => rf.Join(_dataContext.RefFiles.Where(p =>
							_dataContext.DocRcReadViews.Any(v => v.IsnLclassif == user.UserId && v.IsnDoc == p.IsnRefDoc)),
							x => x.IsnRefFile, r => r.IsnRefFile, (x, r) => x)) as IQueryable<T>;
				}

				break;
			case 2:
			case 3:
				if (context.Source is IQueryable<IRefFile> refFileResolution)
				{
					// Types 2 and 3 share one view keyed by file and user, so all three source
					// kinds filter on IsnRefFile directly, without a join.
					context.Source = refFileResolution.ModifyQueryInsidePaging(refFile => refFile
							.Where(p =>
								_dataContext.RefFileListResolutionReadViews.Any(v => v.IsnLclassif == user.UserId && v.IsnRefFile == p.IsnRefFile)))
						as IQueryable<T>;
				}
				else if (context.Source is IQueryable<IRefFileAccess> refFileResolutionAccess)
				{
					context.Source = refFileResolutionAccess.ModifyQueryInsidePaging(refFile => refFile
							.Where(p =>
								_dataContext.RefFileListResolutionReadViews.Any(v => v.IsnLclassif == user.UserId && v.IsnRefFile == p.IsnRefFile)))
						as IQueryable<T>;
				}
				else if (context.Source is IQueryable<IRefFileEds> refFileResolutionEds)
				{
					context.Source = refFileResolutionEds.ModifyQueryInsidePaging(refFile => refFile
							.Where(p =>
								_dataContext.RefFileListResolutionReadViews.Any(v => v.IsnLclassif == user.UserId && v.IsnRefFile == p.IsnRefFile)))
						as IQueryable<T>;
				}

				break;
			case 4:
			case 5:
			case 6:
			case 10:
				// By default the file must appear in the project read view for this user. The two
				// view-mode checks below may replace this rule, and because the FromRc. check runs
				// last, it wins when both match.
				Expression<Func<IRefFile, bool>> searchExpr = f => _dataContext.RefFilePrjReadViews
					.Any(v => v.IsnRefFile == f.IsnRefFile && v.IsnLclassif == user.UserId);
				if (context.GetDeloContext().ViewContext.VcMode.Contains("RegPrj", StringComparison.OrdinalIgnoreCase))
				{
					// Awaited whenever the mode contains RegPrj, even if a FromRc. mode then
					// discards it. The file passes when any project card whose IsnPrj equals the
					// file's IsnRefDoc satisfies the expression.
					var prjSearchExpr = await PrjQueryRightsChecker.RegPrjSearchExprAsync(_dataContext, _sysParmsCachingService, user.UserId, context.CancellationToken);
					searchExpr = f => _dataContext.PrjRcs.Where(p => p.IsnPrj == f.IsnRefDoc).Any(prjSearchExpr);
				}
				if (context.GetDeloContext().ViewContext.VcMode.StartsWith("FromRc.", StringComparison.OrdinalIgnoreCase))
				{
					// A mode starting with FromRc. lifts the restriction entirely for these types.
					searchExpr = p => true;
				}
				if (context.Source is IQueryable<IRefFile> refFileRc)
				{
					context.Source = refFileRc.ModifyQueryInsidePaging(refFile => refFile
						.Where(searchExpr)) as IQueryable<T>;
				}
				else if (context.Source is IQueryable<IRefFileAccess> refFileRcAccess)
				{
					// Joining to RefFiles filtered by searchExpr lets the same IRefFile expression
					// restrict child rows.
					context.Source =
						refFileRcAccess.ModifyQueryInsidePaging(refFile => refFile
								.Join(_dataContext.RefFiles.Where(searchExpr),
									rfp => rfp.IsnRefFile, rf => rf.IsnRefFile, (rfp, rf) => rfp))
							as IQueryable<T>;
				}
				else if (context.Source is IQueryable<IRefFileEds> refFileRcEds)
				{
					context.Source = refFileRcEds.ModifyQueryInsidePaging(refFile => refFile
						.Join(_dataContext.RefFiles.Where(searchExpr),
							rfp => rfp.IsnRefFile, rf => rf.IsnRefFile, (rfp, rf) => rfp)) as IQueryable<T>;
				}

				break;
			case 7:
				if (context.Source is IQueryable<IRefFile> refFileTempRc)
				{
					// Type 7 follows the pattern of types 2 and 3 but reads
					// RefFileListTempRcReadViews.
					context.Source = refFileTempRc.ModifyQueryInsidePaging(refFile => refFile
							.Where(p =>
								_dataContext.RefFileListTempRcReadViews.Any(v => v.IsnLclassif == user.UserId && v.IsnRefFile == p.IsnRefFile)))
						as IQueryable<T>;
				}
				else if (context.Source is IQueryable<IRefFileAccess> refFileTempRcAccess)
				{
					context.Source = refFileTempRcAccess.ModifyQueryInsidePaging(refFile => refFile
							.Where(p =>
								_dataContext.RefFileListTempRcReadViews.Any(v => v.IsnLclassif == user.UserId && v.IsnRefFile == p.IsnRefFile)))
						as IQueryable<T>;
				}
				else if (context.Source is IQueryable<IRefFileEds> refFileTempRcEds)
				{
					context.Source = refFileTempRcEds.ModifyQueryInsidePaging(refFile => refFile
							.Where(p =>
								_dataContext.RefFileListTempRcReadViews.Any(v => v.IsnLclassif == user.UserId && v.IsnRefFile == p.IsnRefFile)))
						as IQueryable<T>;
				}

				break;
			case 8:
				// Type 8 has no per-row rule: a user holding the Users technical right sees
				// everything, and anyone else gets an always-false filter and so an empty result.
				if (!user.HasTechRight(TechRightDelo.Users))
				{
					context.Source = context.Source.ModifyQueryInsidePaging(refFile => refFile.Where(p => false));
				}
				break;
			case 9:
				if (context.Source is IQueryable<IRefFile> refFileBufMessage)
				{
					// Type 9 follows the same pattern with RefFileListBufMessageReadViews.
					context.Source = refFileBufMessage.ModifyQueryInsidePaging(refFile => refFile
							.Where(p =>
								_dataContext.RefFileListBufMessageReadViews.Any(v => v.IsnLclassif == user.UserId && v.IsnRefFile == p.IsnRefFile)))
						as IQueryable<T>;
				}
				else if (context.Source is IQueryable<IRefFileAccess> refFileBufMessageAccess)
				{
					context.Source = refFileBufMessageAccess.ModifyQueryInsidePaging(refFile => refFile
							.Where(p =>
								_dataContext.RefFileListBufMessageReadViews.Any(v => v.IsnLclassif == user.UserId && v.IsnRefFile == p.IsnRefFile)))
						as IQueryable<T>;
				}
				else if (context.Source is IQueryable<IRefFileEds> refFileBufMessageEds)
				{
					context.Source = refFileBufMessageEds.ModifyQueryInsidePaging(refFile => refFile
							.Where(p =>
								_dataContext.RefFileListBufMessageReadViews.Any(v => v.IsnLclassif == user.UserId && v.IsnRefFile == p.IsnRefFile)))
						as IQueryable<T>;
				}

				break;
		}

		// Reached for every type from 1 to 10, including type 8 when the query was emptied.
		return true;
	}
}
