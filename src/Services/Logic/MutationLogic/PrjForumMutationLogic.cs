/*
 * Applies rules to project forum entries. Pre logic stores the entity and loads its project card,
 * and the rights check uses that card. Post logic assigns a new key to added entries and checks
 * the card's current flag and stage, and the reverse step saves the project.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class PrjForumMutationLogic : BasePrjMutationLogic
    {
        /// <summary>
        /// Set in ApplyPreLogicAsync; post logic writes the new key into it, so pre logic must run
        /// first.
        /// </summary>
        protected IPrjForum PrjForum;

        public PrjForumMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            PrjForum = (IPrjForum)entityEntry.Entity;
            await InitPrjRcFromReferenceAsync("PrjRc", PrjForum, cancellationToken);
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Rights are checked only when the project card is not itself being changed. In that
            // case a failed read check raises OTHER_76, and a failed work-with-project check
            // raises OTHER_66.
            if (!PrjRcState.HasAnyChange())
            {
                if (!await PrjRcSecurityService.CanReadAsync(cancellationToken))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_76");
                }
                if (!await PrjRcSecurityService.CanWorkWithPrjAsync(cancellationToken))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_66");
                }
            }
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.State == EntityState.Added)
            {
                // Only added forums get a key from seq_forum; existing ones keep theirs.
                PrjForum.IsnPrjForum = await DataContextHelper.GetSeqAsync("seq_forum", cancellationToken);
            }
            
            CheckPrjRcCurrentFlag();
            CheckPrjStage(entityEntry);
        }
        
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            await PrjSaveAsync(cancellationToken);
        }        
    }
}
