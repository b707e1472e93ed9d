/*
 * Mutation logic whose CheckRightsAsync finishes at once without any test, so mutations of this
 * type pass the rights step unchecked. Every other step is inherited from BaseMutationLogic.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
	public class SevAssociationMutationLogic : BaseMutationLogic
	{
		public SevAssociationMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
		{
		}

		protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.CompletedTask;
		}
	}
}
