/*
 * Mutation logic for the archive value row of a project card. ApplyPreLogicAsync binds the entity
 * and loads the parent project card, forbids deletion, and checks the card's current flag and
 * stage. It then applies the shared archive logic with the card's doc group and rejects a second
 * row for the same project. The rights check runs only while the parent card itself has no pending
 * change. ApplyLogicReverseAsync saves the card unless ArDetached is set.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Логика мутаций для <see cref="IArPrjValue"/>.
    /// </summary>
    public class ArPrjValueMutationLogic : BasePrjMutationLogic
    {
        protected IArPrjValue ArPrjValue;

        public ArPrjValueMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        /// <summary>
        /// Takes the doc group from DocgroupCachingService by the card's DueDocgroup, so
        /// InitPrjRcFromReferenceAsync must have loaded PrjRc first.
        /// </summary>
        private async Task<Docgroup> GetDocgroupAsync(CancellationToken cancellationToken = default)
        {
            var docgroupCachingService = ServiceProvider.GetRequiredService<DocgroupCachingService>();
            return await docgroupCachingService.GetDocgroupAsync(PrjRc.DueDocgroup, cancellationToken);
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            ArPrjValue = (IArPrjValue)entityEntry.Entity;

            await InitPrjRcFromReferenceAsync(nameof(IArPrjValue.PrjRc), ArPrjValue, cancellationToken);

            // Deletion is rejected right after the card is loaded, before the flag and stage
            // checks.
            if (entityEntry.State == EntityState.Deleted)
            {
                throw new InvalidOperationException(SystemErrors.AR_PRJ_CANNOT_DELETE);
            }

            CheckPrjRcCurrentFlag();
            CheckPrjStage(entityEntry);

            var docgroup = await GetDocgroupAsync(cancellationToken);
            // The cached doc group is handed to the shared archive logic of the base class.
            await ApplyArPrjDocLogicAsync(entityEntry, docgroup, cancellationToken);

            // Allows one row per project: an addition fails with ENTITY_DOUBLE when the table
            // already holds a row with the same IsnPrj.
            if (entityEntry.State == EntityState.Added)
            {
                if (await DataContext.ArPrjValues.AnyAsync(p => p.IsnPrj == ArPrjValue.IsnPrj, cancellationToken))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_DOUBLE", Resources.ArPrjValue_name);
                }
            }
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            // Detached entries skip the rights check entirely.
            if (entityEntry.State == EntityState.Detached)
            {
                return;
            }

            // Runs only when the project card has no pending change. The user must be able to read
            // the card (OTHER_76) and then to work with projects (OTHER_66).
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

        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // When ArDetached is set, the card is not saved here.
            if (ArDetached)
            {
                return;
            }

            await PrjSaveAsync(cancellationToken);
        }
    }
}
