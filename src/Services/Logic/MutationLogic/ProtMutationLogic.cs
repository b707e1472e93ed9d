/*
 * Handles mutations for the IProtWrite and IProtInfo types listed in SupportedTypes. Its only
 * override is a rights check that does nothing, so these entities pass that step without any
 * check.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class ProtMutationLogic : BaseMutationLogic
    {
        public ProtMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Completes at once, so this step never raises a rights error.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Lists the entity interfaces this logic is meant for, as a hash set that can be looked up
        /// by type.
        /// </summary>
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type> { typeof(IProtWrite), typeof(IProtInfo) };
    }
}
