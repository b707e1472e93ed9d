/*
 * Builds middleware contexts for running mutations and queries outside a request pipeline. Each
 * context is bound to a data context, a User, optional user data and a cancellation token. Most
 * factories create the context with a null first constructor argument. SetDeloContext then
 * attaches the user, the operation type, the rights-check flag and, optionally, a ViewContext.
 * Mutation factories accept only None or Mutation, query factories reject Mutation, and overloads
 * without verifyRights pass true. The two copy overloads take User, UserData, Db and the token
 * from an existing context and skip SetDeloContext.
 */
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading;
using Microsoft.Extensions.Caching.Memory;
using Briraria.Delo.Platform.Storage.Extensions;

namespace Briraria.Delo.Platform.Storage.Helpers
{
	public static class MiddlewareHelper
	{
		public static MutationContext CreateMutationContext(
			IDataContext db,
			User user,
			bool verifyRights,
			IDictionary<string, object> userData = null,
			ExtProtOperationType extProtOperationType = ExtProtOperationType.None,
			CancellationToken cancellationToken = default)
		{
			// Any operation type other than None or Mutation throws ArgumentOutOfRangeException.
			switch (extProtOperationType)
			{
				case ExtProtOperationType.None:
				case ExtProtOperationType.Mutation:
					MutationContext mc = new MutationContext(null, userData, db, cancellationToken);
					mc.SetDeloContext(user, extProtOperationType, verifyRights);
					return mc;
				default:
					throw new ArgumentOutOfRangeException(nameof(extProtOperationType));
			}
		}

		public static MutationContext CreateMutationContext(
			IDataContext db,
			User user,
			bool verifyRights,
			ViewContext viewContext,
			IDictionary<string, object> userData = null,
			ExtProtOperationType extProtOperationType = ExtProtOperationType.None,
			CancellationToken cancellationToken = default)
		{
			switch (extProtOperationType)
			{
				case ExtProtOperationType.None:
				case ExtProtOperationType.Mutation:
					MutationContext mc = new MutationContext(null, userData, db, cancellationToken);
					// Same as the overload above, except that the ViewContext is passed on to
					// SetDeloContext.
					mc.SetDeloContext(user, extProtOperationType, verifyRights, viewContext);
					return mc;
				default:
					throw new ArgumentOutOfRangeException(nameof(extProtOperationType));
			}
		}

		/// <summary>
		/// Shorthand that always turns rights checking on.
		/// </summary>
		public static MutationContext CreateMutationContext(
			IDataContext db,
			User user,
			IDictionary<string, object> userData = null,
			ExtProtOperationType extProtOperationType = ExtProtOperationType.None,
			CancellationToken cancellationToken = default)
		 => MiddlewareHelper.CreateMutationContext(db, user, true, userData, extProtOperationType, cancellationToken);

		public static MutationContext CreateMutationContext(
			IDataContext db,
			User user,
			ViewContext viewContext,
			IDictionary<string, object> userData = null,
			ExtProtOperationType extProtOperationType = ExtProtOperationType.None,
			CancellationToken cancellationToken = default)
		=> MiddlewareHelper.CreateMutationContext(db, user, true, viewContext, userData, extProtOperationType, cancellationToken);

		/// <summary>
		/// Copies only these four values, with no SetDeloContext call.
		/// </summary>
		public static MutationContext CreateMutationContext(MiddlewareContextBase baseContext)
			=> new MutationContext(baseContext.User, baseContext.UserData, baseContext.Db, baseContext.CancellationToken);

		public static MutationContext CreateMutationContext(Briraria.Platform.Storage.Middleware.IMiddlewareContext baseContext)
			=> new MutationContext(baseContext.User, baseContext.UserData, baseContext.Db, baseContext.CancellationToken);

		/// <summary>
		/// Unlike the other factories, this accepts any operation type, including Mutation, and
		/// takes verifyRights and viewContext as optional values.
		/// </summary>
		public static MiddlewareContextBase CreateBaseContext(
			IDataContext db,
			User user,
			bool verifyRights = true,
			ViewContext viewContext = null,
			IDictionary<string, object> userData = null,
			ExtProtOperationType extProtOperationType = ExtProtOperationType.None,
			CancellationToken cancellationToken = default)
		{
			MiddlewareContextBase mc = new MiddlewareContextBase(null, userData, db, null, cancellationToken);
			mc.SetDeloContext(user, extProtOperationType, verifyRights, viewContext);
			return mc;
		}

		[Obsolete("Use CreateBaseContext.")]
		public static MiddlewareContextBase CreateQueryContext(
		   IDataContext db,
		   User user,
		   bool verifyRights = true,
		   IDictionary<string, object> userData = null,
		   ExtProtOperationType extProtOperationType = ExtProtOperationType.None,
		   CancellationToken cancellationToken = default)
		{
			// This older query factory rejects Mutation with ArgumentOutOfRangeException and
			// cannot take a ViewContext.
			if (extProtOperationType == ExtProtOperationType.Mutation)
			{
				throw new ArgumentOutOfRangeException(nameof(extProtOperationType));
			}
			MiddlewareContextBase mc = new MiddlewareContextBase(null, userData, db, null, cancellationToken);
			mc.SetDeloContext(user, extProtOperationType, verifyRights);
			return mc;
		}

		public static QueryContext<TEntity> CreateQueryContext<TEntity>(
		   IDataContext db,
		   User user,
		   bool verifyRights = true,
		   ViewContext viewContext = null,
		   IDictionary<string, object> userData = null,
		   ExtProtOperationType extProtOperationType = ExtProtOperationType.None,
		   CancellationToken cancellationToken = default)
		{
			// This guard throws InvalidOperationException, not the ArgumentOutOfRangeException
			// used by the other guards, so callers catching one type will miss the other.
			if (extProtOperationType == ExtProtOperationType.Mutation)
			{
				throw new InvalidOperationException($"{nameof(extProtOperationType)} cannot be {nameof(ExtProtOperationType.Mutation)} for {nameof(QueryContext<TEntity>)}.");
			}

			QueryContext<TEntity> mc = new QueryContext<TEntity>(null, null, userData, db, cancellationToken);
			mc.SetDeloContext(user, extProtOperationType, verifyRights, viewContext);
			return mc;
		}
	}
}
