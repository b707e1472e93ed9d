/*
 * Narrows reads of resolutions and their dependent records (replies, prolongations, resolution
 * cards, project copies, repeat resolutions and reminders) to rows the current user may see.
 * AddRightsCheckInner builds an IResolution predicate as an expression tree. When the query is
 * linked to a document, the predicate only requires a row in ResolutionReadShortViews. Otherwise
 * it also requires that the referenced document passes a document predicate. That predicate comes
 * from DocRcReadViews, or from the visited-nodes helper when the visitor asks for it. The
 * predicate is then applied inside paging, directly on resolutions or through a join on the
 * resolution key for the other types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;

using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
	public class ResolutionQueryRightsChecker : BaseQueryRightsChecker
	{
		/// <summary>
		/// Resolved once in the constructor and read only when a resolution query needs the
		/// visited-nodes document predicate.
		/// </summary>
		private readonly RefLinkVisitedNodesHelperService _visitedNodesHelper;
		public ResolutionQueryRightsChecker(IServiceProvider serviceProvider, User user)
			: base(serviceProvider, user)
		{
			_visitedNodesHelper = serviceProvider.GetRequiredService<RefLinkVisitedNodesHelperService>();
		}

		/// <summary>
		/// Returns true for every instance, so this checker never requests a rights check for
		/// mutations.
		/// </summary>
		protected override bool SkipCheckRightsForMutation => true;

		protected override void AddRightsCheckInner<T>(QueryContext<T> context)
		{
			// No predicate is added when the context is already linked to resolutions, or when
			// reminders are reached through replies. In those cases the source is returned
			// unchanged.
			if (context.IsLinked<IResolution>() || (context.Source is IQueryable<IReminder> && context.IsLinked<IReply>()))
				return;
			Expression<Func<IResolution, bool>> searchExpr;
			// добавление предиката для связанных резолюций
			if (context.IsLinked<IDocRc>())
			{
				var p = Expression.Parameter(typeof(IResolution), "p");
				// Single picks Queryable.Any(IQueryable<T>, Expression<Func<T,bool>>) by full
				// signature, which excludes the one-argument Any overload. It throws if the set of
				// overloads ever yields zero or several matches.
				var method = typeof(Queryable).GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
				  .Single(m => m.Name == "Any"
					&& m.IsGenericMethodDefinition == true
					&& m.IsStatic == true
					&& m.GetGenericArguments().Length == 1
					&& m.GetParameters().Length == 2
					&& m.ReturnType == typeof(bool)
					&& m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new Type[] {
						typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]),
						typeof(Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool))) })
				  ).MakeGenericMethod(typeof(IResolutionReadShortView));
				var v = Expression.Parameter(typeof(IResolutionReadShortView), "v");
				// Builds p => DataContext.ResolutionReadShortViews.Any(v => v.IsnLclassif ==
				// UserId && (long?)v.IsnResolution == p.IsnResolution). DataContext and UserId are
				// property reads on a constant of this checker. They are evaluated when the query
				// is translated, not copied into the tree here.
				searchExpr = Expression.Lambda<Func<IResolution, bool>>(
										Expression.Call(
											null,
											method,
												Expression.Property(Expression.Property(Expression.Constant(this), "DataContext"), nameof(IDataContext.ResolutionReadShortViews)),
												Expression.Quote(
												  Expression.Lambda<Func<IResolutionReadShortView, bool>>(
													Expression.AndAlso(
													  Expression.Equal(
														Expression.Property(v, "IsnLclassif"),
														Expression.Property(Expression.Constant(this), nameof(UserId))),
													Expression.Equal(
														Expression.Convert(Expression.Property(v, "IsnResolution"), typeof(long?)),
														Expression.Property(p, nameof(IResolution.IsnResolution)))),
													v)
												)),
											p);
			}
			else
			{
				Expression<Func<IDocRc, bool>> docRcSearchExpr;
				var p = Expression.Parameter(typeof(IDocRc), "p");
				var method = typeof(Queryable).GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
				  .Single(m => m.Name == "Any"
					&& m.IsGenericMethodDefinition == true
					&& m.IsStatic == true
					&& m.GetGenericArguments().Length == 1
					&& m.GetParameters().Length == 2
					&& m.ReturnType == typeof(bool)
					&& m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new Type[] {
						typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]),
						typeof(Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool))) })
				  ).MakeGenericMethod(typeof(IDocRcReadView));
				var v = Expression.Parameter(typeof(IDocRcReadView), "v");
				// Default document predicate: d => DataContext.DocRcReadViews.Any(v =>
				// v.IsnLclassif == UserId && (long?)v.IsnDoc == d.IsnDoc). It is built the same
				// way as the resolution predicate.
				docRcSearchExpr = Expression.Lambda<Func<IDocRc, bool>>(
										Expression.Call(
											null,
											method,
												Expression.Property(Expression.Property(Expression.Constant(this), "DataContext"), nameof(IDataContext.DocRcReadViews)),
												Expression.Quote(
												  Expression.Lambda<Func<IDocRcReadView, bool>>(
													Expression.AndAlso(
													  Expression.Equal(
													   Expression.Property(v, "IsnLclassif"),
													   Expression.Property(Expression.Constant(this), nameof(UserId)))
													   ,
													Expression.Equal(
													  Expression.Convert(Expression.Property(v, "IsnDoc"), typeof(long?)),
													  Expression.Property(p, nameof(IDocRc.IsnDoc)))),
													v)
												)),
											p);

				// The visited-nodes path is considered only when the query itself selects
				// resolutions. Dependent types keep the view-based document predicate.
				if (context.Source is IQueryable<IResolution>)
				{ // запрос резолюций
					var queryVisitedNodesVisitor = new DocRcQueryVisitedNodesVisitor();
					// The visitor walks the whole source expression. Its CheckVisitedNodes flag
					// decides whether the helper predicate replaces the default.
					queryVisitedNodesVisitor.Visit(context.Source.Expression);
					if (queryVisitedNodesVisitor.CheckVisitedNodes)
					{ 
						// добавление предиката обработки пройденного пути 
						var helperPredicate = _visitedNodesHelper.DocRcQueryAndVisitedNodes(UserId);
						// A null helper result leaves the DocRcReadViews predicate in place, so
						// the document check is never dropped.
						if (helperPredicate != null)
							docRcSearchExpr = helperPredicate; 
					}
				}

				var p1 = Expression.Parameter(typeof(IResolution), "p");
				var method1 = typeof(Queryable).GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
				  .Single(m => m.Name == "Any"
					&& m.IsGenericMethodDefinition == true
					&& m.IsStatic == true
					&& m.GetGenericArguments().Length == 1
					&& m.GetParameters().Length == 2
					&& m.ReturnType == typeof(bool)
					&& m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new Type[] {
						typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]),
						typeof(Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool))) })
				  ).MakeGenericMethod(typeof(IResolutionReadShortView));
				var v1 = Expression.Parameter(typeof(IResolutionReadShortView), "v");
				// d is the parameter of the inner Where over DocRcs that finds the resolution's
				// referenced document.
				var d = Expression.Parameter(typeof(IDocRc), "d");
				// Final predicate: the resolution must be in the user's short view AND some DocRc
				// with IsnDoc == p.IsnRefDoc must satisfy docRcSearchExpr. For example, a visible
				// resolution whose referenced document fails the check is excluded. Both Any calls
				// are translated into subqueries.
				searchExpr = Expression.Lambda<Func<IResolution, bool>>(
										Expression.AndAlso(
										Expression.Call(
											null,
											method1,
												Expression.Property(Expression.Property(Expression.Constant(this), "DataContext"), nameof(IDataContext.ResolutionReadShortViews)),
												Expression.Quote(
												  Expression.Lambda<Func<IResolutionReadShortView, bool>>(
													Expression.AndAlso(
													  Expression.Equal(
														Expression.Property(v1, "IsnLclassif"),
														Expression.Property(Expression.Constant(this), nameof(UserId))),
													Expression.Equal(
														Expression.Convert(Expression.Property(v1, "IsnResolution"), typeof(long?)),
														Expression.Property(p1, nameof(IResolution.IsnResolution)))),
													v1)
												))
												,
										Expression.Call(
											null,
											typeof(Queryable).GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
											  .Single(m => m.Name == "Any"
												&& m.IsGenericMethodDefinition == true
												&& m.IsStatic == true
												&& m.GetGenericArguments().Length == 1
												&& m.GetParameters().Length == 2
												&& m.ReturnType == typeof(bool)
												&& m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new Type[] {
													typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]),
													typeof(Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool))) })
											).MakeGenericMethod(typeof(IDocRc)),
											Expression.Call(
												null,
												typeof(Queryable).GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
												  .Single(m => m.Name == "Where"
													&& m.IsGenericMethodDefinition == true
													&& m.IsStatic == true
													&& m.GetGenericArguments().Length == 1
													&& m.GetParameters().Length == 2
													&& m.ReturnType == typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0])
													&& m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new Type[] {
														typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]),
														typeof(Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool))) })
												).MakeGenericMethod(typeof(IDocRc)),
												Expression.Property(Expression.Property(Expression.Constant(this), "DataContext"),
												  nameof(IDataContext.DocRcs)),
												Expression.Quote(
												  Expression.Lambda<Func<IDocRc, bool>>(
													Expression.Equal(
													  Expression.Property(d, nameof(IDocRc.IsnDoc)),
													  Expression.Property(p1, nameof(IResolution.IsnRefDoc))), d))
												),
											Expression.Quote(docRcSearchExpr))),

										p1);
			}

			// T stays open here, so the switch tests the runtime queryable type to choose how
			// searchExpr is applied.
			IQueryable<T> source = context.Source;

			switch (source)
			{
				case IQueryable<IResolution> resolution:
					// The filter goes inside paging via ModifyQueryInsidePaging so that paging
					// counts only permitted rows. The result is cast back to IQueryable<T>, which
					// matches because this case was chosen by that type.
					context.Source = resolution.ModifyQueryInsidePaging(resolution =>
					{
						return resolution.Where(searchExpr);
					}) as IQueryable<T>;
					break;
				case IQueryable<IReply> resolution:
					context.Source = resolution.ModifyQueryInsidePaging(resolution =>
					{
						// An inner join against filtered resolutions on IsnResolution keeps only
						// replies whose resolution passes searchExpr and projects the reply back
						// unchanged.
						return resolution.Join(DataContext.Resolutions.Where(searchExpr), rep => rep.IsnResolution, v => v.IsnResolution, (rep, v) => rep);
					}) as IQueryable<T>;
					break;
				case IQueryable<IProlongation> resolution:
					context.Source = resolution.ModifyQueryInsidePaging(resolution =>
					{
						return resolution.Join(DataContext.Resolutions.Where(searchExpr), rep => rep.IsnResolution, v => v.IsnResolution, (rep, v) => rep);
					}) as IQueryable<T>;
					break;
				case IQueryable<IResolutionCard> resolution:
					context.Source = resolution.ModifyQueryInsidePaging(resolution =>
					{
						return resolution.Join(DataContext.Resolutions.Where(searchExpr), rc => rc.IsnResolution, v => v.IsnResolution, (rc, v) => rc);
					}) as IQueryable<T>;
					break;
				case IQueryable<IResolutionPrjCopy> resolution:
					context.Source = resolution.ModifyQueryInsidePaging(resolution =>
					{
						return resolution.Join(DataContext.Resolutions.Where(searchExpr), rpc => rpc.IsnResolution, v => v.IsnResolution, (rpc, v) => rpc);
					}) as IQueryable<T>;
					break;
				case IQueryable<IRepeatRes> resolution:
					context.Source = resolution.ModifyQueryInsidePaging(resolution =>
					{
						// Repeat resolutions are matched by IsnActiveResolution, not by a plain
						// resolution key.
						return resolution.Join(DataContext.Resolutions.Where(searchExpr), rr => rr.IsnActiveResolution, v => v.IsnResolution, (rr, v) => rr);
					}) as IQueryable<T>;
					break;
				case IQueryable<IReminder> resolution:
					context.Source = resolution.ModifyQueryInsidePaging(resolution =>
					{
						// Reminders are keyed through their Reply's IsnResolution. The
						// null-forgiving operator only silences the compiler, and the join runs in
						// the query provider.
						return resolution.Join(DataContext.Resolutions.Where(searchExpr), r => r.Reply!.IsnResolution, v => v.IsnResolution, (r, v) => r);
					}) as IQueryable<T>;
					break;
				default:
					// Any source type without a case here is rejected with the base class's
					// wrong-type exception.
					throw WrongTypeException<T>();
			}
		}

		/// <summary>
		/// Lists exactly the element types handled by the switch above. A new entry needs a
		/// matching case, or its queries will reach the throwing default.
		/// </summary>
		public static readonly HashSet<Type> SupportedTypes = new()
		{
			typeof(IResolution),
			typeof(IReply),
			typeof(IResolutionCard),
			typeof(IResolutionPrjCopy),
			typeof(IRepeatRes),
			typeof(IReminder),
			typeof(IProlongation),
		};
	}
}
