/*
 * Guards changes to MEDO participants. CheckRightsAsync demands the admin Delo right and then the
 * organization-list tech right. ApplyPostLogicAsync keeps each gate id owned by at most one
 * participant whose organization is not deleted.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class MedoParticipantMutationLogic : BaseMutationLogic
    {
        public MedoParticipantMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // The admin right is checked first, so a user lacking both rights gets the NO_RIGHT
            // error.
            if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
            }

            if (!User.HasTechRight(TechRightDelo.OrganizList))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", TechRightNames.OrganizList);
            }

            return Task.CompletedTask;
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var participant = (IMedoParticipant)entityEntry.Entity;

            // The check runs only for a gate owner (GateOwner 1) with a non-empty GateId, and only
            // when the row is new or its GateId or GateOwner changed.
            if (participant.GateOwner == 1
                && entityEntry.IsAddedOrAnyFieldsChanged(nameof(participant.GateId), nameof(participant.GateOwner))
                && !string.IsNullOrEmpty(participant.GateId))
            {
                // Only owners of the same GateId whose organization row exists with Deleted 0
                // count, so participants of deleted organizations do not block reuse of the gate.
                var query = DataContext.MedoParticipants
                    .Where(p => p.GateOwner == 1 && p.GateId == participant.GateId && DataContext.OrganizCls.Where(o => o.IsnNode == p.IsnOrganiz && o.Deleted == 0).Any());
                // When updating, rows with the same IsnOrganiz are excluded so that the row does
                // not conflict with itself.
                if (entityEntry.State != EntityState.Added)
                {
                    query = query.Where(p => p.IsnOrganiz != participant.IsnOrganiz);
                }

                var exists = await query.AnyAsync(cancellationToken);
                if (exists)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("MEDO_PARTICIPANT_ERROR_GATE");
                }
            }
        }
    }
}
