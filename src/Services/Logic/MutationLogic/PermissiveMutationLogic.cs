/*
 * Mutation logic for the four entity interfaces listed in SupportedTypes. Its CheckRightsAsync
 * completes at once, so this step asks no right for any of them.
 */
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public class PermissiveMutationLogic : BaseMutationLogic
{
    public PermissiveMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context) { }

    /// <summary>
    /// The set is static, so it can be read without creating an instance of this logic.
    /// </summary>
    public static readonly HashSet<Type> SupportedTypes = new()
        { 
            typeof(INtfyEvent),  typeof(IBrirariaJob), typeof(IDepReestrType), typeof(IRdsExport)
        };

    protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default) => Task.CompletedTask;
}
