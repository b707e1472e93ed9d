/*
 * Restricts data queries over buffer folders, messages, message fields, user folders, rules and
 * channels to allowed folders. A folder is allowed if its KindFolder is 1 or 2, or its name is one
 * of two fixed names. Users without the BufCL tech right also need a BufUserFolder row linking
 * them to that folder. Each source type reaches the folder by its own path, and the filter is
 * applied through ModifyQueryInsidePaging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using GraphQLParser.AST;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

public class BufQueryRightsChecker : BaseQueryRightsChecker
{
	public static readonly HashSet<Type> SupportedTypes = new()
	{
		typeof(IBufFolder),
		typeof(IBufMessage),
		typeof(IBufMessageFields),
		typeof(IBufUserFolder),
		typeof(IBufRule),
		typeof(IBufChannel),
		typeof(IRepeatResult)
	};

	public BufQueryRightsChecker(IServiceProvider serviceProvider, User user)
		: base(serviceProvider, user) { }

	protected override void AddRightsCheckInner<T>(QueryContext<T> context)
	{
		// Sources linked from a folder or message get no filter here and are returned unchanged.
		if (context.IsLinked<IBufFolder>() || context.IsLinked<IBufMessage>())
		{
			return;
		}

		// The tech right only removes the per-user folder join. The folder-kind and name filter
		// still applies in every branch.
		var techRight = User.HasTechRight(TechRightDelo.BufCL);

		IQueryable<IBufFolder> bufFolderQuery = null;

		// Built only for message and message-field sources, because only those branches join
		// through it. For every other type it stays null.
		if (typeof(T) == typeof(IBufMessage) || typeof(T) == typeof(IBufMessageFields))
		{
			bufFolderQuery = DataContext.BufFolders.Where(p => p.KindFolder == 1 || p.KindFolder == 2 ||
				p.Name == "МЭДО входящие" || p.Name == "СДМО");
			if (!techRight)
			{
				bufFolderQuery = bufFolderQuery.Join(DataContext.BufUserFolders.Where(p => p.IsnUser == UserId), bf => bf.IsnFolder,
					uf => uf.IsnFolder, (bf, uf) => bf);
			}
		}

		if (context.Source is IQueryable<IBufFolder> buf)
		{
			buf = buf.ModifyQueryInsidePaging(p => p.Where(p => p.KindFolder == 1 || p.KindFolder == 2 ||
				p.Name == "МЭДО входящие" || p.Name == "СДМО"));
			if (!techRight)
			{
				buf = buf.ModifyQueryInsidePaging(p => p.Join(DataContext.BufUserFolders.Where(p => p.IsnUser == UserId),
					bf => bf.IsnFolder, uf => uf.IsnFolder, (bf, uf) => bf));
			}
			// This cast succeeds because the source already matched IQueryable<IBufFolder>, so T
			// is that interface.
			context.Source = buf as IQueryable<T>;
		}
		else if (context.Source is IQueryable<IBufRule> br)
		{
			// Rules are matched to folders by an Any subquery on IsnFolder. This keeps each rule
			// at most once for the kind and name check.
			br = br.ModifyQueryInsidePaging(p => p.Where(r => DataContext.BufFolders.Any(p => p.IsnFolder == r.IsnFolder &&
				(p.KindFolder == 1 || p.KindFolder == 2 || p.Name == "МЭДО входящие" || p.Name == "СДМО"))));
			if (!techRight)
			{
				br = br.ModifyQueryInsidePaging(p => p.Join(DataContext.BufUserFolders.Where(p => p.IsnUser == UserId),
					r => r.IsnFolder, uf => uf.IsnFolder, (r, uf) => r));
			}
			context.Source = br as IQueryable<T>;
		}
		else if (context.Source is IQueryable<IBufMessage> bm)
		{
			context.Source = bm.ModifyQueryInsidePaging(p => p.Join(bufFolderQuery, bm => bm.IsnFolder, bf => bf.IsnFolder, ((bm, bf) => bm))) as IQueryable<T>;
		}
		else if (context.Source is IQueryable<IBufMessageFields> bmf)
		{
			// Message fields reach their folder in two steps, first through the message by
			// IsnMessage and then to the allowed folders by IsnFolder.
			context.Source = bmf.ModifyQueryInsidePaging(
				p => p.Join(DataContext.BufMessages.Join(bufFolderQuery, bm => bm.IsnFolder, bf => bf.IsnFolder, ((bm, bf) => bm)),
					bmf => bmf.IsnMessage, bm => bm.IsnMessage, (bmf, bm) => bmf)) as IQueryable<T>;
		}
		else if (context.Source is IQueryable<IBufUserFolder> buf2)
		{
			buf2 = buf2.ModifyQueryInsidePaging(p => p.Join(DataContext.BufFolders.Where(p => p.KindFolder == 1 || p.KindFolder == 2 ||
				p.Name == "МЭДО входящие" || p.Name == "СДМО"), uf =>uf.IsnFolder, bf => bf.IsnFolder, (uf, bf) => uf));
			if (!techRight)
			{
				// User-folder rows already carry IsnUser, so a direct Where replaces the join used
				// in the other branches.
				buf2 = buf2.ModifyQueryInsidePaging(p => p.Where(p => p.IsnUser == UserId));
			}
			context.Source = buf2 as IQueryable<T>;
		}
		else if (context.Source is IQueryable<IBufChannel> bf)
		{
			// Channels are checked through their BufFolder navigation property rather than a join.
			bf = bf.ModifyQueryInsidePaging(p => p.Where(p => p.BufFolder.KindFolder == 1 || p.BufFolder.KindFolder == 2 ||
				p.BufFolder.Name == "МЭДО входящие" || p.BufFolder.Name == "СДМО"));
			if (!techRight)
			{
				bf = bf.ModifyQueryInsidePaging(p => p.Join(DataContext.BufUserFolders.Where(p => p.IsnUser == UserId), bf => bf.IsnFolder, uf => uf.IsnFolder, (bf, uf) => bf));
			}
			context.Source = bf as IQueryable<T>;
		}
		else
		{
			// Any source type that matches none of the branches above throws.
			throw WrongTypeException<T>("AddRightsCheckInner");
		}
	}
}
