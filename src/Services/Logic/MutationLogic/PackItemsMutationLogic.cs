/*
 * Mutation logic for pack items that adds nothing of its own. CheckRightsAsync is overridden to
 * complete at once, so this step demands no right for these entries.
 */
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public class PackItemsMutationLogic : BaseMutationLogic
{
    public PackItemsMutationLogic(IServiceProvider serviceProvider, IMiddlewareContext context) : base(serviceProvider, context) { }

    protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default) => Task.CompletedTask;
}
