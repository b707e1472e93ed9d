/*
 * Handles changes to dossier access-list rows (IDosAcl). ApplyPreLogicAsync captures the row and
 * loads its dossier into fields that every later step reads, so it has to run before any other
 * step. Rights are checked unless the dossier itself is new. Adds and updates are then validated,
 * with default flags and uniqueness checks, while deletes remove the row's folder items in a
 * scoped save. WriteProtAsync writes a protocol record for insert, for delete, and for an update
 * only when OwnerFlag or the tracked rights changed. ApplyLogicReverseAsync places the dossier
 * into, or takes it out of, the department cabinet's own folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using ValidationHelper = Briraria.Delo.Platform.Storage.Helpers.ValidationHelper<Briraria.Delo.Platform.Storage.Model.Helpers.ResourceManagerWrapperDelo>;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Every override and private helper works on _dosAcl and Dossier, both filled in
    /// ApplyPreLogicAsync from the entry being saved.
    /// </summary>
    public class DosAclMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// The entity under mutation, cast from the entry; it stays null until ApplyPreLogicAsync
        /// runs.
        /// </summary>
        private IDosAcl _dosAcl;

        /// <summary>
        /// The dossier that _dosAcl refers to, loaded once and reused by the rights check, the
        /// protocol and cabinet placement.
        /// </summary>
        protected IDossier Dossier;

        public DosAclMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(
            EntityEntry entityEntry, 
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // A direct cast, so an entity that is not IDosAcl throws InvalidCastException here.
            _dosAcl = (IDosAcl)entityEntry.Entity;

            // Досье
            Dossier = await DataContextHelper.GetEntityFromReferenceAsync<IDosAcl, IDossier>(
                _dosAcl, p => p.Dossier, cancellationToken);

            // запись в список записей на модификацию
            Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues, entityEntry.CurrentValues, true));
        }

        protected override async Task CheckRightsAsync(
            EntityEntry entityEntry,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Access rows saved together with a dossier that is still Added in this context skip
            // the rights check completely.
            if (DataContext.Entry(Dossier).State == EntityState.Added)
            {
                return;
            }

            // Either owner status or the edit-ACL right is enough; failing both throws with the
            // DOSSIER_NO_EDIT_ACL_RIGHT key.
            var security = DataContextHelper.DossierSecurity(Dossier);

            // проверяем, что пользователь может изменить права на доступ пользователям тек. подразделения
            if (!await security.IsOwnerAsync(cancellationToken) &&
                !await security.CanEditAclAsync(cancellationToken))
            {
                throw BusinessErrorLoc<BusinessLogicException>("DOSSIER_NO_EDIT_ACL_RIGHT");
            }
        }

        protected override async Task ApplyPostLogicAsync(
            EntityEntry entityEntry,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Validation runs only for add or update; a delete skips straight to removing folder
            // items below.
            if (entityEntry.State.IsAddOrUpdate())
            {
                // контроль обязательных полей
                ValidationHelper.ValidateValueRequired<IDosAcl, long?, IDossier>(_dosAcl.IsnDossier, _dosAcl.Dossier, "IsnDossier");
                // DueDep is required, and the next call rejects changing it on an existing row.
                ValidationHelper.ValidateValueRequired<IDosAcl, string>(_dosAcl.DueDep, "DueDep");

                //контроль на изменение зависимого значения
                ValidationHelper.ValidateValueNotChanged(entityEntry, "DueDep");

                // если добавление, то по умолчанию устанавливаем 0 в поля OwnerFlag и FolderFlag
                if (entityEntry.State == EntityState.Added)
                {
                    // Defaults are filled only on insert, so an update that leaves a flag null
                    // fails the required check below instead of being filled.
                    if (_dosAcl.OwnerFlag == null) { _dosAcl.OwnerFlag = 0; }
                    if (_dosAcl.FolderFlag == null) { _dosAcl.FolderFlag = 0; }
                }

                // контроль обязательных полей
                ValidationHelper.ValidateValueRequired<IDosAcl, long?>(_dosAcl.OwnerFlag, "OwnerFlag");
                // Both flags are limited to the values 0 and 1 passed here.
                ValidationHelper.ValidateValueEnum<IDosAcl, long?>(_dosAcl.OwnerFlag, "OwnerFlag", 0L, 1L);

                ValidationHelper.ValidateValueRequired<IDosAcl, long?>(_dosAcl.FolderFlag, "FolderFlag");
                ValidationHelper.ValidateValueEnum<IDosAcl, long?>(_dosAcl.FolderFlag, "FolderFlag", 0L, 1L);

                // не должно быть двух пар с одинаковыми ссылками
                if (await DataContextHelper.EntityHasDoubleValueAsync<IDosAcl>(entityEntry, cancellationToken,
                        new string[]{ "IsnDossier", "Dossier" },
                        new string[]{ "DueDep" }))
                {
                    // The key is the dossier (IsnDossier or the Dossier navigation) plus DueDep,
                    // so a second row for the same department on the same dossier raises OTHER_63
                    // with the localized DosAcl name.
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_63", Resources.DosAcl_name);
                }

                // не должно быть двух владельцев
                if (await DataContextHelper.EntityHasDoubleValueAsync<IDosAcl>(entityEntry, nameof(IDosAcl.OwnerFlag), 1L,
                        cancellationToken,
                        new string[] { "IsnDossier", "Dossier" },
                        new string[] { "OwnerFlag" }))
                {
                    // This call also passes OwnerFlag with 1L and groups by dossier and OwnerFlag,
                    // aiming the check at rows marked as owner, so a dossier keeps a single owner
                    // row.
                    throw BusinessErrorLoc<BusinessLogicException>("DOSSIER_NO_SEVERAL_OWNERS");
                }
            }

            // This call is made for every state, but the method acts only on Deleted.
            await RemoveDossierFromCabAsync(entityEntry, cancellationToken);
        }

        /// <summary>
        /// Called only from ApplyLogicReverseAsync with the base entry. Its Original and Current
        /// snapshots supply the before and after FolderFlag. The department is resolved from
        /// DueDep, and the target is that department cabinet's folder of kind MyFolder.
        /// </summary>
        private async Task PutDossierToCabAsync(
            MutationEntry entry, 
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Проверка обрабатывается только при добавлении либо обновлении записи IDosAcl
            if (!entry.State.IsAddOrUpdate())
            {
                return;
            }

            var dosStatus = await DataContextHelper.GetEntityFromReferenceAsync<IDossier, IDosStatusCl>(
                Dossier, p => p.DosStatusCl, cancellationToken);

            var dep = await DataContextHelper.GetDepartmentAsync(_dosAcl.DueDep, cancellationToken);

            var folder = await DataContextHelper.GetEntityAsync<IFolder>(
                cancellationToken,
                ("IsnCabinet", dep.Dep.IsnCabinet),
                ("FolderKind", CabinetFolderKind.MyFolder));

            // If the cabinet has no such folder, the dossier is neither placed nor removed.
            if (folder == null) { return; }

            if (entry.State == EntityState.Modified)
            {
                /*
                 * Если для записи IDosAcl было обновление, при этом FolderFlag была равна 1 и 
                 * стала равна 0, то производится удаление всех 
                 * записей IDosFolderItem, связанных с записью IDosAcl по атрибуту IsnDosAcl.
                 * После чего мы завершаем работу, т.к. 
                 * FolderFlag = 0 (нельзя перемещать досье)
                 * и удалять IDosAcl нельзя, иначе автор потеряет доступ к досье, 
                 * что недопустимо
                 */
                if (((IDosAcl)entry.Original).FolderFlag == 1
                    && ((IDosAcl)entry.Current).FolderFlag == 0)
                {
                    // When FolderFlag goes from 1 to 0, all folder items of this access row are
                    // marked deleted and saved at once. Nothing more is done in that case.
                    foreach (var folderItem in await DataContextHelper.GetCollectionAsync<IDosAcl, IDosFolderItem>(
                        _dosAcl, p => p.DosFolderItems, cancellationToken))
                    {
                        DataContext.SetDeletedState(folderItem);
                    }

                    await SaveChangesAsync(null, cancellationToken);
                    return;
                }

                // A null status or a null ClearCabinet counts as 0. For example, a status with
                // ClearCabinet null, FolderFlag 1 and UserCount 3 passes, while UserCount 0 or
                // null skips the update.
                if (_dosAcl.FolderFlag == 1 && 
                    (dosStatus?.ClearCabinet ?? 0) == 0 && folder.UserCount > 0)
                {
                    IDosFolderItem dosForUpdate = null;

                    // SingleOrDefault throws if the row has more than one item in the same folder.
                    // The loop breaks at the first hit, and a dossier with no access rows leaves
                    // dosForUpdate null.
                    foreach (var dosAcl in await DataContextHelper.GetCollectionAsync<IDossier, IDosAcl>(
                        Dossier, p => p.DosAcls, cancellationToken))
                    {
                        dosForUpdate = (await DataContextHelper.GetCollectionAsync<IDosAcl, IDosFolderItem>(
                            _dosAcl, p => p.DosFolderItems, cancellationToken))
                            .SingleOrDefault(p => p.IsnFolder == folder.IsnFolder);

                        if (dosForUpdate != null)
                        {
                            break;
                        }
                    }

                    if (dosForUpdate == null)
                    {
                        // No item exists yet in this folder, so a new one is added with the green
                        // flag set.
                        AppendDosFolderItem(folder);
                    }
                    else
                    {
                        /*
                         * Проверяем только свои записи, т.е. только те DosFolderItem, которые  связаны с изменяемым (добавляемым)
                         * IDosAcl. Это позволит избежать зацикливания, которое могло бы иметь место , если бы действия 
                         * спускались вглубь вложенного иерархического подразделения  
                         * и снова изменяли для него зеленый флаг, что, в свою очередь, спровоцировало бы новый спуск   (цикл)         
                        */

                        // установка зелёного флага, если появились новые права
                        if (dosForUpdate.GreenFlag != 1)
                        {
                            // Only newly granted A, L or U rights set the flag; removed rights do
                            // not. For example, original "L" and current "LA" gains A, so
                            // GreenFlag becomes 1.
                            var original = ((IDosAcl)entry.Original).Rights;
                            var current = _dosAcl.Rights;

                            if ((!original.Contains("A") && current.Contains("A")) ||
                                (!original.Contains("L") && current.Contains("L")) ||
                                (!original.Contains("U") && current.Contains("U")))
                            {
                                // The item is attached to the context first, so the GreenFlag
                                // assignment is saved by the following SaveChangesAsync.
                                DataContext.EnsureTracked(dosForUpdate);
                                dosForUpdate.GreenFlag = 1;
                            }
                        } 
                    }
                    
                    // One save covers both the appended item and the green-flag update.
                    await SaveChangesAsync(null, cancellationToken);
                }
            }
            else
            {
                // добавление IDosAcl: досье помещается в папку, если его там ещё нет
                if (_dosAcl.FolderFlag != 1 ||
                    (dosStatus?.ClearCabinet ?? 0) != 0 ||
                    folder.UserCount == null || folder.UserCount == 0)
                {
                    // An inserted row without the transfer flag, a clearing status, or a folder
                    // with null or zero UserCount leaves the cabinet untouched.
                    return;
                }

                // Each access row of the dossier is checked through its own folder items. If any
                // row already has an item in this folder, the dossier is already there and nothing
                // is appended.
                foreach (var dosAcl in await DataContextHelper.GetCollectionAsync<IDossier, IDosAcl>(
                    Dossier, p => p.DosAcls, cancellationToken))
                {
                    if ((await DataContextHelper.GetCollectionAsync<IDosAcl, IDosFolderItem>(
                            dosAcl, p => p.DosFolderItems, cancellationToken))
                        .Any(p => p.IsnFolder == folder.IsnFolder))
                    {
                        return;
                    }
                }

                AppendDosFolderItem(folder);
                await SaveChangesAsync(null, cancellationToken);
            }
        }

        /// <summary>
        /// Where is deferred, so the filter on items already marked Deleted in the outer
        /// DataContext runs when the scoped delegate enumerates the items.
        /// </summary>
        private async Task RemoveDossierFromCabAsync(EntityEntry entry,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Удаление IDosAcl
            if (entry.State != EntityState.Deleted)
            {
                return;
            }

            var dosFolderItems = (await DataContextHelper.GetCollectionAsync<IDosAcl, IDosFolderItem>(
                    _dosAcl, p => p.DosFolderItems, cancellationToken))
                .Where(p => !(DataContext.Entry(p).State == EntityState.Deleted));

            // The items are marked deleted through the scoped provider's IDataContext and saved
            // within that scope, apart from the outer context.
            await SaveScopedChangesAsync(provider =>
            {
                var dataContext = provider.GetRequiredService<IDataContext>();

                foreach (var item in dosFolderItems)
                {
                    dataContext.SetDeletedState(item);
                }

                return Task.CompletedTask;
            }, null, cancellationToken);
        }

        /// <summary>
        /// Builds the department name followed by the rights in parentheses, with CanRead always
        /// first. For example, Rights "LA", OwnerFlag 1 and FolderFlag 0 give name, then (CanRead,
        /// CanEditDoc, CanEditAcl, Owner) as ProtMessages texts.
        /// </summary>
        private async Task<string> GetCommentAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // получаем подразделение из кэша
            var dep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(_dosAcl.DueDep, cancellationToken);

            // This initial value is always overwritten below.
            var right = string.Empty;
            var rightList = new List<string> { ProtMessages.CanRead };
            if (_dosAcl.Rights.Contains("L")) { rightList.Add(ProtMessages.CanEditDoc); }
            if (_dosAcl.Rights.Contains("U")) { rightList.Add(ProtMessages.CanEditReq); }
            if (_dosAcl.Rights.Contains("A")) { rightList.Add(ProtMessages.CanEditAcl); }
            if (_dosAcl.OwnerFlag == 1) { rightList.Add(ProtMessages.Owner); }
            if (_dosAcl.FolderFlag == 1) { rightList.Add(ProtMessages.CanTransfer); }
            right = $" ({string.Join(", ", rightList)})";

            return $"{dep.Dep.ClassifName}{right}";
        }

        /// <summary>
        /// Lists the original and the new rights in the same order as GetCommentAsync, each quoted.
        /// Both halves open with the department name and the Was or Became rights labels.
        /// </summary>
        private async Task<string> GetEditCommentAsync(IDosAcl original,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // получаем подразделение из кэша
            var dep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(_dosAcl.DueDep, cancellationToken);

            var originalRights = new List<string>();
            var newRights = new List<string>();
            originalRights.Add(ProtMessages.CanRead);
            if (original.Rights.Contains("L")) { originalRights.Add(ProtMessages.CanEditDoc); }
            if (original.Rights.Contains("U")) { originalRights.Add(ProtMessages.CanEditReq); }
            if (original.Rights.Contains("A")) { originalRights.Add(ProtMessages.CanEditAcl); }
            if (original.OwnerFlag == 1) { originalRights.Add(ProtMessages.Owner); }
            if (original.FolderFlag == 1) { originalRights.Add(ProtMessages.CanTransfer); }

            newRights.Add(ProtMessages.CanRead);
            if (_dosAcl.Rights.Contains("L")) { newRights.Add(ProtMessages.CanEditDoc); }
            if (_dosAcl.Rights.Contains("U")) { newRights.Add(ProtMessages.CanEditReq); }
            if (_dosAcl.Rights.Contains("A")) { newRights.Add(ProtMessages.CanEditAcl); }
            if (_dosAcl.OwnerFlag == 1) { newRights.Add(ProtMessages.Owner); }
            if (_dosAcl.FolderFlag == 1) { newRights.Add(ProtMessages.CanTransfer); }

            return $"{dep.Dep.ClassifName}. {ProtMessages.Was} {ProtMessages.Rights} {string.Join(", ", originalRights.Select(req => $"'{req}'"))}. " +
                   $"{ProtMessages.Became} {ProtMessages.Rights} {string.Join(", ", newRights.Select(req => $"'{req}'"))}";
        }

        /// <summary>
        /// Returns true if any flag is found in exactly one of the two strings. For example, rights
        /// "LU", original "L" and flags L, U, A: L is in both, U is only in the new string, so the
        /// result is true. An empty flag list gives false.
        /// </summary>
        private static bool HasDiffInRights(string rights, string origRights, params string[] flags)
        {
            foreach (var flag in flags)
            {
                // Появился признак
                if (rights.Contains(flag) && !origRights.Contains(flag))
                {
                    return true;
                }

                // Пропал признак
                if (!rights.Contains(flag) && origRights.Contains(flag))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Nothing is written for a new dossier. Insert, update and delete use operation codes "I",
        /// "U" and "D" with otherwise matching arguments.
        /// </summary>
        protected override async Task WriteProtAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Для добавленного Dossier не создается запись о протоколе!
            if (DataContext.Entry(Dossier).State == EntityState.Added)
            {
                return;
            }

            if (entityEntry.State == EntityState.Added)
            {
                // For insert, the dossier key is passed as a delegate in the slot that sits after
                // the one where update and delete pass Dossier.IsnDossier directly.
                ProtWrite.Write(_dosAcl, "DOS", "U", "I", "ACL", null, () => Dossier.IsnDossier,
                    await GetCommentAsync(cancellationToken), null, null);
            }
            // запись протокола
            // 6. если для записи IDosAcl было обновление права OwnerFlag  (даже если он не изменился)
            // или если изменились права Rights f FolderFlag, 
            // создается запись прокола
            else if (entityEntry.State == EntityState.Modified)
            {
                var dosAclChanged = entityEntry.AnyFieldsChanged("OwnerFlag");

                // получение текущих значений для полей Rights и FolderFlag
                // проверка изменений для полей Rights и FolderFlag
                var originalDosAcl =
                    DataContextHelper.GetOriginalEntity<IDosAcl>(_dosAcl);

                if (!dosAclChanged)
                {
                    // Only letters L, U and A are compared, so other letters in Rights never
                    // trigger a record. FolderFlag is compared as a nullable, so null against 0
                    // counts as a change.
                    dosAclChanged = HasDiffInRights(_dosAcl.Rights, originalDosAcl.Rights, "L", "U", "A") || 
                                    (_dosAcl.FolderFlag != originalDosAcl.FolderFlag);
                }

                if (dosAclChanged)
                {
                    ProtWrite.Write(_dosAcl, "DOS", "U", "U", "ACL", Dossier.IsnDossier, null,
                        await GetEditCommentAsync(originalDosAcl, cancellationToken));
                }
            }
            else if (entityEntry.State == EntityState.Deleted)
            {
                // The delete record reuses the rights comment built from the row's current values.
                ProtWrite.Write(_dosAcl, "DOS", "U", "D", "ACL", Dossier.IsnDossier, null,
                    await GetCommentAsync(cancellationToken));
            }
        }

        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Single throws unless exactly one entry is flagged IsBase.
            var entry = Entries.Single(p => p.IsBase == true);

            await PutDossierToCabAsync(entry, cancellationToken);
        }

        /// <summary>
        /// Sets both the navigation and the key for the access row and the folder, marks the new
        /// item green and Added. The caller saves it.
        /// </summary>
        private void AppendDosFolderItem(IFolder folder)
        {
            var dosFolderItem = DataContext.CreateDosFolderItem();
            dosFolderItem.DosAcl = _dosAcl;
            dosFolderItem.IsnDosAcl = _dosAcl.IsnDosAcl;
            dosFolderItem.Folder = folder;
            dosFolderItem.IsnFolder = folder.IsnFolder;
            dosFolderItem.GreenFlag = 1;

            DataContext.SetAddedState(dosFolderItem);
        }
    }
}
