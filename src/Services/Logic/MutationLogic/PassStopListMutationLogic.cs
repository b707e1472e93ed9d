/*
 * Handles pass stop list entries by keeping the entity from ApplyPreLogicAsync in PassStopList for
 * the later steps. CheckRightsAsync requires the admin right and then delegates to a classifier
 * rights check with the stored entity. ApplyPostLogicAsync requires ClassifName. Both later
 * methods read the field, so ApplyPreLogicAsync must run first for the same entry.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public class PassStopListMutationLogic : BaseMutationLogic
{
    /// <summary>
    /// Holds the entity of the current entry and is null until ApplyPreLogicAsync sets it.
    /// </summary>
    protected IPassStopList PassStopList = default!;

    public PassStopListMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context) { }

    protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        PassStopList = (IPassStopList)entityEntry.Entity;
        return Task.CompletedTask;
    }

    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        if (!User!.HasDeloRight(AbsoluteRightDelo.Admin))
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
        // This runs only after the admin check has passed, and it receives the stored entity and
        // the middleware context rather than the entry.
        await DataContextHelper.ClassifFunctions.PassStopListCheckRightsAsync(PassStopList, Context);
    }

    protected override Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // ClassifName is checked in the post step rather than the pre step, using the entity
        // stored earlier.
        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IPassStopList, string>(
            PassStopList.ClassifName, nameof(IPassStopList.ClassifName));
        return Task.CompletedTask;
    }
}
