/*
 * Gates session queries on the Users tech right without filtering them. A user lacking it gets a
 * NO_RIGHT business error; otherwise the context source is left untouched, whatever its element
 * type.
 */
using System;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

public class WapiSessionQueryRightsChecker : BaseQueryRightsChecker
{
	public WapiSessionQueryRightsChecker(IServiceProvider serviceProvider, User user) :
		base(serviceProvider, user) { }

	protected override void AddRightsCheckInner<T>(QueryContext<T> context)
	{
		// No row-level filter follows, so a permitted user sees every row of the source.
		if (!User.HasTechRight(TechRightDelo.Users))
			throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", TechRightNames.Users);
	}
}
