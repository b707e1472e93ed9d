/*
 * Refuses every query routed through its inner check by throwing DeniedEntityAccessException for
 * any type parameter. SkipCheckRightsForMutation is overridden to true.
 */
using System;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

public class TempRcQueryRightsChecker(IServiceProvider serviceProvider, User user)
    : BaseQueryRightsChecker(serviceProvider, user)
{
    protected override bool SkipCheckRightsForMutation => true;

    protected override void AddRightsCheckInner<T>(QueryContext<T> sourceQuery)
    {
        // No type check comes before the throw, so even the matching entity type is denied.
        throw DeniedEntityAccessException<T>(nameof(AddRightsCheckInner));
    }
}
