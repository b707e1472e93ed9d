/*
 * Handles saving and deleting WAPI session records. ApplyPreLogicAsync stores the session in the
 * WapiSession field, which CheckRightsAsync and ApplyLogicReverseAsync then read, so it has to run
 * before them. For a new session without an App, the pre-logic also rejects a save when the same
 * Uisn already has an app-less session. It then records the entry in Entries. On deletion, the
 * reverse logic queues a WAPI_SESSION event and ends the database session whose id is stored in
 * DbSpid.
 */
using System;
using System.Linq;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Briraria.Platform.Storage.Middleware;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Platform.Storage;
using Properties = Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class WapiSessionMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// Set only in ApplyPreLogicAsync; the other overrides depend on that call having happened
        /// first for the same entry.
        /// </summary>
        protected IWapiSession WapiSession;
        public WapiSessionMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            WapiSession = (IWapiSession)entityEntry.Entity;
            if (entityEntry.State == EntityState.Added && WapiSession.App == null)
            {
                // The lock name includes the Uisn, so callers checking app-less sessions for the
                // same user request the same lock before the lookup below.
                await DbLock.GetAsync(DataContext.Database, $"Briraria.Delo.Platform.WapiSession.UISN.{WapiSession.Uisn}.WithoutApp", cancellationToken);

                // Sessions marked Deleted in this same save are collected so the check below does
                // not count a session about to be removed.
                var deletedIsls = DataContext.ChangeTracker.Get<IWapiSession>(p => p.State == EntityState.Deleted).Select(p => p.IslSid).ToArray();

                // With Uisn 12 and a stored app-less session whose IslSid is in deletedIsls, the
                // query finds nothing and the insert proceeds; any other app-less session for 12
                // makes it throw.
                if (await DataContext.WapiSessions.Where(p => p.Uisn == WapiSession.Uisn && p.App == null && !deletedIsls.Contains(p.IslSid)).AnyAsync(cancellationToken))
                {
                    throw new InvalidOperationException(SystemErrors.WAPI_SESSION_IN_DB);
                }
            }

            // Every session entry is recorded, whatever its state or App, so the reverse logic can
            // later find the base entry and its state.
            Entries.Add(new MutationEntry(entityEntry.Entity,
                                      entityEntry.State,
                                      true,
                                      entityEntry.OriginalValues,
                                      entityEntry.CurrentValues));
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (!User.HasTechRight(TechRightDelo.Users))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", Properties.Resources.UserCl_name);
            }

            // Uses the Uisn of the session stored in the pre-logic step, not the entry passed in.
            if (!await DataContextHelper.UserRightsHelper().HasUsersRightForUserAsync(WapiSession.Uisn, cancellationToken))
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }
        }

        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // The follow-up below runs only when the base entry was a deletion; added and modified
            // sessions take no action here.
            if (Entries.FirstOrDefault(p => p.IsBase).State == EntityState.Deleted)
            {
                // The event key is the deleted session's IslSid as a string; IslSid.Value throws
                // if it is null.
                await DataContextHelper.AddEvntQueueItemAsync(2L,
                                                              "WAPI_SESSION",
                                                              WapiSession.IslSid.Value.ToString(),
                                                              null,
                                                              string.Empty,
                                                              cancellationToken);

                // DbSpid holds the database session id as text: "57" leads to ending session 57,
                // while blank or non-numeric text skips the call.
                if (!string.IsNullOrWhiteSpace(WapiSession.DbSpid) && int.TryParse(WapiSession.DbSpid, out int sid))
                {
                    await DataContextHelper.KillDbSessionAsync(sid, cancellationToken);
                }
            }
        }
    }
}
