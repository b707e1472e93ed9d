/*
 * Checks the current user's rights before an inventory record is saved. Entries with no pending
 * change skip the check entirely. Otherwise the record's kind decides which parent card is loaded
 * through IsnDocRc. That parent's docgroup then decides which right is required, and a missing
 * right is reported as a localized business error.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class InventoryMutationLogic : BaseMutationLogic
    {
        public InventoryMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (!entityEntry.State.HasAnyChange()) return;

            var entity = (IInventory)entityEntry.Entity;

            // The card that owns the record is resolved from its Due through the department cache.
            // Its DepartmentDue is the card against which the document registration right is
            // tested below.
            string cardDue = (await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(entity.Due, cancellationToken))
                .Dep.DepartmentDue;

            // When KindDoc is 7, IsnDocRc is read as the key of a project card (IPrjRc). The user
            // then needs the absolute AddProject right for that project's docgroup.
            if (entity.KindDoc == 7L)
            {
                var prjRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(entity.IsnDocRc, cancellationToken);

                if (!User.HasDeloRightForDocgroup(AbsoluteRightDelo.AddProject, prjRc.DueDocgroup))
                {
                    throw Helpers.ErrorHelper.CommonBusinessError<BusinessLogicException>("INVENTORY_PRJ_RIGHT_ERROR");
                }
            }
            else
            {
                // For every other KindDoc, IsnDocRc is read as the key of a document card. The
                // user needs RegDoc on the owning card for that document's docgroup.
                var docRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IDocRc>(entity.IsnDocRc, cancellationToken);

                if (!User.HasCardRight(CardRightDelo.RegDoc, cardDue, docRc.DueDocgroup))
                {
                    throw Helpers.ErrorHelper.CommonBusinessError<BusinessLogicException>("INVENTORY_RC_RIGHT_ERROR");
                }
            }
        }
    }
}
