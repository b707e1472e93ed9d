/*
 * Adds no rights check of its own. The inner method is empty, so it rejects no type parameter and
 * adds no restriction to the query context.
 */
using System;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

public class SupportInfoQueryRightsChecker(IServiceProvider serviceProvider, User user)
    : BaseQueryRightsChecker(serviceProvider, user)
{
    protected override void AddRightsCheckInner<T>(QueryContext<T> context) { }
}
