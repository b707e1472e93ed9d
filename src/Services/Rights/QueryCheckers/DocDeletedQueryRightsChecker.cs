/*
 * Leaves read queries untouched, adding no filter. It returns true for SkipCheckRightsForMutation,
 * which signals the base class to skip the rights check when the entity is mutated.
 */
using System;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;


namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

public class DocDeletedQueryRightsChecker : BaseQueryRightsChecker
{
    public DocDeletedQueryRightsChecker(IServiceProvider serviceProvider, User user) : base(serviceProvider, user)
    {
    }

    protected override bool SkipCheckRightsForMutation => true;

    protected override void AddRightsCheckInner<T>(QueryContext<T> context)
    {
        //nothing to do (only for delete)
    }
}
