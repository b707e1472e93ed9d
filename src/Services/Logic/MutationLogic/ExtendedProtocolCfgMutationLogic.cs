/*
 * Allows a change to the extended protocol configuration only when the user has both the Delo
 * Admin absolute right and the ProtVigruz technical right. It overrides only the rights check.
 */
using System.Threading;
using System.Threading.Tasks;

using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Middleware;

using global::Briraria.Platform.Storage.Exceptions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

using System;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
public class ExtendedProtocolCfgMutationLogic : BaseMutationLogic
{
    public ExtendedProtocolCfgMutationLogic(IServiceProvider provider, IMiddlewareContext context)
        : base(provider, context)
    { }

    /// <summary>
    /// The entry's state is never consulted, so every kind of change needs the same two rights. The
    /// Admin check runs first, so a user missing both rights gets the Admin error.
    /// </summary>
    protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new())
    {
        if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
        {
            throw ErrorHelper.NoRight(AbsoluteRightNames.Admin);
        }

        if (!User.HasTechRight(TechRightDelo.ProtVigruz))
        {
            throw ErrorHelper.NoRight(TechRightNames.ProtVigruz);
        }

        return Task.CompletedTask;
    }
}
