/*
 * Limits queries over dossiers and their dependent records to rows the current user may read.
 * AddRightsCheckInner builds one dossier filter from the user's right and the read view, then
 * applies it inside paging. Dossier queries use it directly, while child record queries are joined
 * to the filtered dossiers by dossier key. Mutations skip the check, and a context linked to
 * IDossier is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
	public class DossierQueryRightsChecker : BaseQueryRightsChecker
	{
		/// <summary>
		/// These are the types the switch handles; any other T reaches the default branch and
		/// throws.
		/// </summary>
		public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
		{
			typeof(IDossier),
			typeof(IDosAcl),
			typeof(IDosDoc),
			typeof(IDosJournal),
			typeof(IDosPrj),
			typeof(IDosRubric),
			typeof(IDosFolderItem)
		};

		
		public DossierQueryRightsChecker(IServiceProvider serviceProvider, User user) : base(serviceProvider, user)
		{
			
		}

		/// <summary>
		/// Mutation queries get no rights filter from this checker.
		/// </summary>
		protected override bool SkipCheckRightsForMutation => true;
		
		protected override void AddRightsCheckInner<T>(QueryContext<T> context)
		{
			// If the context reports a link to IDossier, no filter is added here.
			if (context.IsLinked<IDossier>())
				return;      

			Expression<Func<IDossier, bool>> searchExpr;
			if (!User.HasDeloRight(AbsoluteRightDelo.WorkWithDossier))
			{
				// Without the dossier right the filter matches nothing, so every supported query
				// returns no rows.
				searchExpr = p => false;
			}
			else
			{
				// A dossier passes only if the read view has a row pairing its key with UserId.
				searchExpr = p => DataContext.DossierReadViews.Any(
					v => v.IsnLclassif == UserId && v.IsnDossier == p.IsnDossier);
			}

			switch (context.Source)
			{
				case IQueryable<IDossier> dos:
					context.Source = dos.ModifyQueryInsidePaging(dos => dos.Where(searchExpr)) as IQueryable<T>;
					break;
				case IQueryable<IDosAcl> dos:
					// The inner join keeps a child row only when its dossier passes the filter.
					context.Source = dos.ModifyQueryInsidePaging(dos => dos.Join(DataContext.Dossiers.Where(searchExpr), dos=> dos.IsnDossier, v => v.IsnDossier, (dos, v) => dos)) as IQueryable<T>;
					break;
				case IQueryable<IDosDoc> dos:
					context.Source = dos.ModifyQueryInsidePaging(dos => dos.Join(DataContext.Dossiers.Where(searchExpr), dos=> dos.IsnDossier, v => v.IsnDossier, (dos, v) => dos)) as IQueryable<T>;
					break;
				case IQueryable<IDosJournal> dos:
					context.Source = dos.ModifyQueryInsidePaging(dos => dos.Join(DataContext.Dossiers.Where(searchExpr), dos=> dos.IsnDossier, v => v.IsnDossier, (dos, v) => dos)) as IQueryable<T>;
					break;
				case IQueryable<IDosPrj> dos:
					context.Source = dos.ModifyQueryInsidePaging(dos => dos.Join(DataContext.Dossiers.Where(searchExpr), dos=> dos.IsnDossier, v => v.IsnDossier, (dos, v) => dos)) as IQueryable<T>;
					break;
				case IQueryable<IDosRubric> dos:
					context.Source = dos.ModifyQueryInsidePaging(dos => dos.Join(DataContext.Dossiers.Where(searchExpr), dos=> dos.IsnDossier, v => v.IsnDossier, (dos, v) => dos)) as IQueryable<T>;
					break;
				case IQueryable<IDosFolderItem> dos:
					// Folder items have no direct dossier key, so they reach it through DosAcl.
					context.Source = dos.ModifyQueryInsidePaging(dos => dos.Join(DataContext.Dossiers.Where(searchExpr), dos=> dos.DosAcl.IsnDossier, v => v.IsnDossier, (dos, v) => dos)) as IQueryable<T>;
					break;
				default:
					// Thrown for any T outside the cases above.
					throw WrongTypeException<T>(nameof(AddRightsCheckInner));
			}
		}
	}
}
