/*
 * Handles save-time rules and protocol for folder items tied to a dossier ACL entry and to a
 * folder in a cabinet. ApplyPreLogicAsync keeps the entity in _dosFolderItem and follows DosAcl to
 * its dossier, setting the inherited Dossier that WriteProtAsync needs. ApplyPostLogicAsync checks
 * the ACL and folder keys, stamps the insert date from the database clock, and defaults and
 * restricts GreenFlag. Only deletions are recorded in the protocol, and the reverse step is
 * replaced with one that does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using static Briraria.Delo.Platform.Storage.Model.Localization.ProtMessages;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Логика мутаций для файла дела
    /// </summary>
	public class DosFolderItemMutationLogic : DosAclMutationLogic
    {
        /// <summary>
        /// Entity being saved, assigned in ApplyPreLogicAsync. The validation and protocol steps
        /// read it, so they must run after that step on the same instance.
        /// </summary>
        private IDosFolderItem _dosFolderItem;

        #region Инициализация

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="context"></param>
        public DosFolderItemMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        #endregion

        #region Основные методы

        /// <summary>
        /// Действия до сохранения в БД
        /// </summary>
        /// <param name="entityEntry"></param>
        /// <param name="cancellationToken"></param>
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            _dosFolderItem = (IDosFolderItem)entityEntry.Entity;

            // The dossier is reached in two reference hops: from the item to its ACL entry, then
            // from that entry to the dossier.
            var dosAcl = await DataContextHelper.GetEntityFromReferenceAsync<IDosFolderItem, IDosAcl>(_dosFolderItem, p => p.DosAcl, cancellationToken);
            var dosseir = await DataContextHelper.GetEntityFromReferenceAsync<IDosAcl, IDossier>(dosAcl, p => p.Dossier, cancellationToken);
            Dossier = dosseir;
        }

        /// <summary>
        /// Действия после сохранения в БД
        /// </summary>
        /// <param name="entityEntry"></param>
        /// <param name="cancellationToken"></param>
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.State.IsAddOrUpdate())
            {
                // Both keys are checked on insert and update alike, before any defaults are
                // applied.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosFolderItem, long?, IDosAcl>(_dosFolderItem.IsnDosAcl, _dosFolderItem.DosAcl, nameof(_dosFolderItem.IsnDosAcl));
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosFolderItem, long?>(_dosFolderItem.IsnFolder, nameof(_dosFolderItem.IsnFolder));

                if (entityEntry.State == EntityState.Added)
                {
                    // The insert date comes from the database clock in UTC, not the application
                    // host. It is set only on insert; this code leaves it untouched on update.
                    _dosFolderItem.InsDate = await DbDateTime.UtcNowAsync(cancellationToken);
                    // A missing GreenFlag becomes 0 on insert. On update a null stays null and
                    // fails the required check below.
                    _dosFolderItem.GreenFlag ??= 0;
                }

                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosFolderItem, long?>(_dosFolderItem.GreenFlag, nameof(_dosFolderItem.GreenFlag));
                // Only 0 and 1 are accepted. For example, 2 raises a validation error.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IDosFolderItem, long?>(_dosFolderItem.GreenFlag, nameof(_dosFolderItem.GreenFlag), 0, 1);
            }
        }

        /// <summary>
        /// Протоколирование
        /// </summary>
        /// <param name="entityEntry"></param>
        /// <param name="cancellationToken"></param>
        protected override async Task WriteProtAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Only removal is protocolled; inserts and updates write nothing here.
            if (entityEntry.State == EntityState.Deleted)
            {
                // Folder and then cabinet are loaded so the record can name the cabinet, which is
                // formatted into DOS_FOLDER_ITEM_REMOVE.
                var fold = await DataContextHelper.GetEntityFromReferenceAsync<IDosFolderItem, IFolder>(_dosFolderItem, p => p.Folder, cancellationToken);
                var cabinet = await DataContextHelper.GetEntityFromReferenceAsync<IFolder, ICabinet>(fold, p => p.Cabinet, cancellationToken);

                ProtWrite.Write(_dosFolderItem, "DOS", "F", "D", "DEL",
                    Dossier.IsnDossier, null, string.Format(DOS_FOLDER_ITEM_REMOVE, cabinet.CabinetName));
            }
        }

        /// <summary>
        /// Overrides the inherited reverse step with an already completed task, so no reverse logic
        /// runs for folder items.
        /// </summary>
        public override Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }

        #endregion


    }
}
