/*
 * Rejects every query on the entity type by throwing the base class's denied-access exception
 * instead of adding any filter.
 */
using System;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;


namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

public class DeniedQueryRightsChecker : BaseQueryRightsChecker
{
    public DeniedQueryRightsChecker(IServiceProvider serviceProvider, User user) : base(serviceProvider, user)
    {
    }

    protected override void AddRightsCheckInner<T>(QueryContext<T> sourceQuery)
    {
        throw DeniedEntityAccessException<T>(nameof(AddRightsCheckInner));
    }
}
