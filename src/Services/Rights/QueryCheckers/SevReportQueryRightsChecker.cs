/*
 * Guards queries over ISevReport. Any other type parameter raises WrongTypeException, and a
 * context that is not linked raises ArgumentException. When both checks pass, nothing is added to
 * the query.
 */
using System;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

public class SevReportQueryRightsChecker(IServiceProvider serviceProvider, User user)
    : BaseQueryRightsChecker(serviceProvider, user)
{
    protected override void AddRightsCheckInner<T>(QueryContext<T> context)
    {
        if (typeof(T) != typeof(ISevReport))
        {
            throw WrongTypeException<T>(nameof(AddRightsCheckInner));
        }

        // Reports are therefore reachable only through a linked query.
        if (!context.IsLinked())
        {
            throw new ArgumentException(
                string.Format(SystemErrors.TableReadForwardDenied, nameof(ISevReport)));
        }
    }
}
