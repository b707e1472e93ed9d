/*
 * Guards queries over ISevAssociation. The inner check accepts only that entity type, and only a
 * query context for which IsLinked() holds; otherwise it throws. It adds no filter of its own.
 * Unlike the report and subscribe checkers, it overrides SkipCheckRightsForMutation to true.
 */
using System;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

public class SevAssociationQueryRightsChecker(IServiceProvider serviceProvider, User user)
    : BaseQueryRightsChecker(serviceProvider, user)
{
    protected override bool SkipCheckRightsForMutation => true;

    protected override void AddRightsCheckInner<T>(QueryContext<T> context)
    {
        if (typeof(T) != typeof(ISevAssociation))
        {
            throw WrongTypeException<T>(nameof(AddRightsCheckInner));
        }

        // A standalone read fails with the localized TableReadForwardDenied message, formatted
        // with the interface name.
        if (!context.IsLinked())
        {
            throw new ArgumentException(
                string.Format(SystemErrors.TableReadForwardDenied, nameof(ISevAssociation)));
        }
    }
}
