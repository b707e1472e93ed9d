/*
 * Handles saves of text lists and of their items. Pre-logic finds the parent list and stores it in
 * SttextList. If the entity is the list, that is the list itself; if it is an item, the list is
 * loaded through the item's reference. The rights check reads that field, so it depends on
 * pre-logic having run for the same entry. Post-logic acts only on lists: a new list gets a key
 * from the classifier sequence, and its owner and shared flag are locked.
 */
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Threading;
using System;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class SttextListMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// Lists and their items both route to this logic, so a change to an item is judged by the
        /// rights on its parent list.
        /// </summary>
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>(
            new Type[]
            {
                typeof(ISttextList),
                typeof(ISttext),
            });

        /// <summary>
        /// The list that governs the current save; it is set in pre-logic and read without a null
        /// check by the later steps.
        /// </summary>
        protected ISttextList SttextList;

        public SttextListMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.Entity is ISttextList sttextList)
            {
                SttextList = sttextList;
            }
            else if (entityEntry.Entity is ISttext sttext)
            {
                // For an item, the parent list is fetched through the item's SttextList reference
                // rather than taken from the item itself.
                SttextList = await DataContextHelper.GetEntityFromReferenceAsync<ISttext, ISttextList>(sttext, p => p.SttextList, cancellationToken);
            }
        }

        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // The save passes with no further check in two cases: a private list (AllFlag 0) owned
            // by the current user, whatever the change; or a shared list (AllFlag nonzero) whose
            // entry has no change. Example: AllFlag 1 in state Modified fails the first clause, so
            // the admin and Users checks below apply.
            if (((SttextList.AllFlag == 0) || !entityEntry.State.HasAnyChange()) &&
                ((SttextList.AllFlag != 0) || (SttextList.IsnUser == UserId)))
            {
            }
            else if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
            {
                // Without the admin right, the error says whether the list belongs to another user
                // or is a shared list being changed.
                if ((SttextList.AllFlag == 0) && (SttextList.IsnUser != UserId))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
                                        "NO_RIGHT_STTEXT_LIST_DIFFERENT_USER", AbsoluteRightNames.Admin);
                }
                else
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
                }
            }
            else if (!User.HasTechRight(TechRightDelo.Users))
            {
                // Even an admin needs the Users tech right to change a shared list or another
                // user's private list.
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", Model.Properties.Resources.UserCl_name);
            }

            return Task.CompletedTask;
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Items need no post-logic; from here on SttextList is the saved list itself.
            if (!(entityEntry.Entity is ISttextList))
            {
                return;
            }

            if (entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Added)
            {
                // A new list always takes its key from seq_classif, which replaces any value the
                // caller sent.
                SttextList.IsnSttextList = await DataContextHelper.GetSeqAsync("seq_classif", cancellationToken);
            }

            if (entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Added)
            {
                if (!SttextList.RefIsnSttextList.HasValue)
                {
                    // With no reference given, a new list refers to itself, so this step must
                    // follow the key assignment above.
                    SttextList.RefIsnSttextList = SttextList.IsnSttextList;
                }
            }

            // Owner and shared flag cannot change on update, so a saved list cannot be moved to
            // another user or switched between private and shared.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(ISttextList.IsnUser), false);
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(ISttextList.AllFlag), false);
        }
    }
}
