/*
 * Handles saves of cabinets and their folders. ApplyPreLogicAsync records each added or updated
 * cabinet as a base MutationEntry. CheckRightsAsync judges a folder by the rights on its parent
 * cabinet, and skips the folder when that cabinet is itself changing in the same save.
 * ApplyPostLogicAsync validates a cabinet's Due and name; on delete it calls a classifier deletion
 * routine and detaches the entry depending on the text it returns. ApplyLogicReverseAsync takes
 * the single base entry and creates any missing folders of kinds 1 to 10.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class CabinetFolderMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// These are the two entity interfaces the methods below branch on; any other entity would
        /// fail the ICabinet cast in CheckRightsAsync.
        /// </summary>
        public static readonly HashSet<Type> SupportedTypes = new()
        {
            typeof(ICabinet), typeof(IFolder)
        };

        public CabinetFolderMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, 
            CancellationToken cancellationToken = default)
        {
            if (entityEntry.Entity is ICabinet && entityEntry.State.IsAddOrUpdate())
            {
                // The true argument marks the entry as base, and ApplyLogicReverseAsync finds it
                // through IsBase. Folders and deleted cabinets are not recorded, so the reverse
                // step does nothing for them.
                Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true,
                    entityEntry.OriginalValues, entityEntry.CurrentValues));
            }

            return Task.CompletedTask;
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            ICabinet cabinet;
            if (entityEntry.Entity is IFolder folder)
            {
                cabinet = await DataContextHelper.GetEntityFromReferenceAsync(folder, p => p.Cabinet, cancellationToken);
                // If the parent cabinet is being added, changed or deleted in the same save, the
                // folder returns here without any rights check of its own.
                if (DataContext.Entry(cabinet).State.HasAnyChange())
                {
                    return;
                }
            }
            else
            {
                cabinet = (ICabinet)entityEntry.Entity;
            }

            // Права на использование модуля
            if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
            }

            if (!User.HasTechRight(TechRightDelo.Cabinets))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", Resources.Cabinet_name);
            }

            var cabinetEntry = DataContext.Entry(cabinet);
            // For an existing cabinet, rights are checked against the stored Due instead of the
            // edited one. A new cabinet has no stored value, so its current Due is used.
            var Due =
                cabinetEntry.State == EntityState.Added ? cabinet.Due : 
                    (string)cabinetEntry.OriginalValues["Due"]!;

            if (!await UserRightsHelperService.HasTechRightForAsync(TechRightDelo.Cabinets, Due, cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT_FOR", Resources.Cabinet_name);
            }
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, 
            CancellationToken cancellationToken = default)
        {
            if (entityEntry.Entity is ICabinet cabinet)
            {
                if (entityEntry.State.IsAddOrUpdate())
                {
                    ValidationHelper<ResourceManagerWrapperDelo>
                        .ValidateValueRequired<ICabinet, string>(cabinet.Due, nameof(ICabinet.Due));
                    // Due is required and may not change after creation, which keeps the position
                    // used by the rights check stable.
                    ValidationHelper<ResourceManagerWrapperDelo>
                        .ValidateValueNotChanged(entityEntry, nameof(ICabinet.Due));

                    ValidationHelper<ResourceManagerWrapperDelo>
                        .ValidateValueRequired<ICabinet, string>(cabinet.CabinetName, nameof(ICabinet.CabinetName));
                }

                if (entityEntry.State == EntityState.Deleted)
                {
                    // Only Item1 of the returned tuple is used, as the error text.
                    var err = (await DataContextHelper.DeleteClassifAsync("CABINET", 
                        cabinet.IsnCabinet!.Value.ToString(), "ISN,SD,MSG", cancellationToken)).Item1;
                    // The match ignores case. When the text contains "del_pfysic", detaching the
                    // entry stops Entity Framework from issuing its own DELETE for the cabinet.
                    if (err.ToLower().IndexOf("del_pfysic") > -1)
                    {
                        entityEntry.State = EntityState.Detached;
                    }
                }
            }
        }

        // Добавляем папки для шкафа
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // SingleOrDefault throws if more than one cabinet was recorded as base in Entries.
            var entity = Entries.SingleOrDefault(p => p.IsBase);
            if (entity == null)
            {
                return;
            }

            var cabinet = (ICabinet)entity.Entity;
            // CacheUse.Reload reads the folders again, so folders added in an earlier save are
            // seen and not created twice.
            var folders = await DataContextHelper.GetCollectionAsync(cabinet, p => p.Folders, cancellationToken,
                false, CacheUse.Reload);
            // Each kind from 1 to 10 is checked separately. For example, a cabinet with folders of
            // kinds 1 to 8 gets new folders of kinds 9 and 10, each with UserCount 0.
            for (int i = 1; i <= 10; i++)
            {
                var folder = folders.FirstOrDefault(f => (int)f.FolderKind! == i);
                if (folder == null)
                {
                    folder = DataContext.CreateFolder();
                    // IsnCabinet is dereferenced with !, so the cabinet must already have its key
                    // by the time this step runs.
                    folder.IsnCabinet = cabinet.IsnCabinet!.Value;
                    folder.FolderKind = (CabinetFolderKind)i;
                    folder.UserCount = 0;
                    DataContext.SetAddedState(folder);
                }

                // This call sits inside the loop, so it runs on each of the ten passes, including
                // passes that added nothing.
                await SaveChangesAsync(null, cancellationToken);
            }
        }
    }
}
