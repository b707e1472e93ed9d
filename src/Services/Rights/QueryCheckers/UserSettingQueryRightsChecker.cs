/*
 * Narrows a user-setting query to rows the current user may see: their own settings, rows with no
 * user, or every row when the user holds the Users tech right. A source of any other type raises
 * the base class's wrong-type error instead of being filtered.
 */
using System;
using System.Linq;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

public class UserSettingQueryRightsChecker : BaseQueryRightsChecker
{
	public UserSettingQueryRightsChecker(IServiceProvider serviceProvider, User user) :
		base(serviceProvider, user) { }

	protected override void AddRightsCheckInner<T>(QueryContext<T> context)
	{
		// Evaluated once here, so the query captures a fixed boolean; when true, the Where keeps
		// every row.
		var hasTechRight = User.HasTechRight(TechRightDelo.Users);
		if (context.Source is IQueryable<IUserSetting> us)
		{
			context.Source = us.ModifyQueryInsidePaging(us => us.Where(p => p.UserId == UserId || p.UserId == null || hasTechRight)) as IQueryable<T>;
		}
		else
		{
			throw WrongTypeException<T>(nameof(AddRightsCheckInner));
		}
	}
}
