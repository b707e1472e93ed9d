/*
 * Applies the same two guards to ISevSubscribe queries. The type parameter must be ISevSubscribe
 * and the context must report IsLinked(); otherwise an exception is thrown.
 * SkipCheckRightsForMutation keeps the base value.
 */
using System;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

public class SevSubscribeQueryRightsChecker(IServiceProvider serviceProvider, User user)
    : BaseQueryRightsChecker(serviceProvider, user)
{
    protected override void AddRightsCheckInner<T>(QueryContext<T> context)
    {
        if (typeof(T) != typeof(ISevSubscribe))
        {
            throw WrongTypeException<T>(nameof(AddRightsCheckInner));
        }

        // The TableReadForwardDenied format string receives the interface name as its argument.
        if (!context.IsLinked())
        {
            throw new ArgumentException(
                string.Format(SystemErrors.TableReadForwardDenied, nameof(ISevSubscribe)));
        }
    }
}
