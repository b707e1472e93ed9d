/*
 * Limits object template saves to templates owned by the current user. ApplyPreLogicAsync stores
 * the entry's entity in ObjTemplate, forbids any change to IsnUser, and turns a zero parent
 * reference into null on insert. CheckRightsAsync then compares the stored owner with UserId, so
 * it depends on ApplyPreLogicAsync having run first for the same entry.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public class ObjTemplateMutationLogic : BaseMutationLogic
{
    /// <summary>
    /// Set per entry by ApplyPreLogicAsync. It stays null until then, despite the default!
    /// initialiser.
    /// </summary>
    protected IObjTemplate ObjTemplate = default!;

    public ObjTemplateMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context) { }

    protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        ObjTemplate = (IObjTemplate)entityEntry.Entity;
        ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(IObjTemplate.IsnUser));
        // On a new template, a RefIsnObjTemplate of 0 is stored as null rather than zero.
        if (entityEntry.State == EntityState.Added && ObjTemplate.RefIsnObjTemplate == 0)
            ObjTemplate.RefIsnObjTemplate = null;

        return Task.CompletedTask;
    }

    protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // Because IsnUser can't change, this compares the owner the row already had, so a user
        // can't take over someone else's template.
        if (ObjTemplate.IsnUser != UserId)
            throw BusinessErrorLoc<BusinessLogicException>("OBJ_TEMPLATE_USER_INVALID");

        return Task.CompletedTask;
    }
}
