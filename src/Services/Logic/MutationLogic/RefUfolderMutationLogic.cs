/*
 * Guards RefUfolder rows that place a document card, project card or resolution into a user
 * folder. ApplyPreLogicAsync accepts only the five KindDoc constants and loads the target folder.
 * It requires the folder's FolderKind to match the kind of object being filed, and stamps the
 * author and creation time on new rows. CheckRightsAsync requires a folder access row for the
 * current user and requires CanUpdate for deletes. For other changes it requires CanUpdate plus
 * read rights on the referenced object, unless that object is itself being changed in the same
 * save.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Класс предоставляет внутреннюю бизнес-логику при работе с связками в пользовательские папки (RefUFolder).
    /// </summary>
    public class RefUfolderMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// The five KindDoc values this logic accepts; any other value is rejected in
        /// ApplyPreLogicAsync.
        /// </summary>
        private const long KindDocPrjRc = 7L;
        private const long KindDocDocRc = 1L;
        private const long KindDocDocRcInt = 2L;
        private const long KindDocDocRcOut = 3L;
        private const long KindDocResolution = 114L;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RefUfolderMutationLogic"/>.
        /// </summary>
        /// <param name="provider">Провайдер запросов для инъекции.</param>
        /// <param name="context">Данные промежуточного обработчика для извлечения общих данных запроса.</param>
        public RefUfolderMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var refUFolder = (IRefUfolder)entityEntry.Entity;

            // For example, a KindDoc of 5 matches none of the five constants and throws before any
            // database read.
            if (refUFolder.KindDoc != KindDocPrjRc && refUFolder.KindDoc != KindDocDocRc && refUFolder.KindDoc != KindDocDocRcInt && refUFolder.KindDoc != KindDocDocRcOut && refUFolder.KindDoc != KindDocResolution)
            {
                throw new InvalidOperationException(string.Format(SystemErrors.InvalidKindObj, refUFolder.KindDoc, KindDocPrjRc));
            }

            var ufolder = await DataContextHelper.GetEntityFromReferenceAsync<IRefUfolder, IUfolder>(refUFolder, p => p.Ufolder, cancellationToken);

            // A folder that cannot be loaded stops the save with the localized OTHER_95 business
            // error.
            if (ufolder == null)
            {
                throw BusinessErrorLoc<BusinessLogicException>("OTHER_95");
            }

            // The three checks map kinds to folder kinds: KindDocPrjRc needs PrjRcKind, the three
            // DocRc kinds need DocRcKind, and KindDocResolution needs ResolutionKind.
            if (refUFolder.KindDoc == KindDocPrjRc && ufolder.FolderKind != UserFolderKind.PrjRcKind)
            {
                throw new InvalidOperationException(string.Format(SystemErrors.InvalidFolderKind, ufolder.FolderKind));
            }

            if ((refUFolder.KindDoc == KindDocDocRc || refUFolder.KindDoc == KindDocDocRcInt || refUFolder.KindDoc == KindDocDocRcOut) && ufolder.FolderKind != UserFolderKind.DocRcKind)
            {
                throw new InvalidOperationException(string.Format(SystemErrors.InvalidFolderKind, ufolder.FolderKind));
            }

            if (refUFolder.KindDoc == KindDocResolution && ufolder.FolderKind != UserFolderKind.ResolutionKind)
            {
                throw new InvalidOperationException(string.Format(SystemErrors.InvalidFolderKind, ufolder.FolderKind));
            }

            // Заполняем поля CreateDate и CreateWho при добавлении записи
            if (entityEntry.State == EntityState.Added)
            {
                // Only added rows are stamped, so updates leave CreateWho and CreateDate as
                // stored; the time comes from DbDateTime.UtcNowAsync rather than from the process
                // clock.
                refUFolder.CreateWho = UserId;
                refUFolder.CreateDate = await DbDateTime.UtcNowAsync(cancellationToken);
            }
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var refUFolder = (IRefUfolder)entityEntry.Entity;

            // Looks up the access row for this folder value and the current user; without one, any
            // change to the reference is refused.
            var ufolderAccess = await DataContextHelper.GetEntityAsync<IUfolderAccess>(cancellationToken, ("IsnUfolder", refUFolder.IsnRefUfolder), ("IsnGrantee", UserId));

            if (ufolderAccess == null)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }

            // При удалении записи проверяем что есть доступ на изменение папки
            if (entityEntry.State == EntityState.Deleted)
            {
                // Deleting a reference needs only update access to the folder; read rights on the
                // referenced object are not checked on this path.
                if (ufolderAccess.CanUpdate == 0)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                }
            }
            else
            {
                if (ufolderAccess.CanUpdate == 0)
                {
                    // When update access is missing, project-card references get an error that
                    // names the folder, and all other kinds get the generic TASK_0 error.
                    if (refUFolder.KindDoc == KindDocPrjRc)
                    {
                        var ufolder = await DataContextHelper.GetEntityFromReferenceAsync<IRefUfolder, IUfolder>(refUFolder, p => p.Ufolder, cancellationToken);
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_81", ufolder.FolderName);
                    }
                    else
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                    }
                }

                if (refUFolder.KindDoc == KindDocPrjRc)
                {
                    var prjRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(refUFolder.IsnRefDoc, cancellationToken);

                    // Read rights on the referenced object are checked only when that object is
                    // unchanged in the current save; an object being added or edited in the same
                    // save passes without the check.
                    if (!DataContext.Entry(prjRc).State.HasAnyChange())
                    {
                        if (!await DataContextHelper.PrjRcSecurity(prjRc).CanReadAsync(cancellationToken))
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("OTHER_76");
                        }
                    }
                }
                else if (refUFolder.KindDoc == KindDocDocRc || refUFolder.KindDoc == KindDocDocRcInt || refUFolder.KindDoc == KindDocDocRcOut)
                {
                    // Same rule for the three DocRc kinds, using the DocRc security helper.
                    var docRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IDocRc>(refUFolder.IsnRefDoc, cancellationToken);

                    if (!Context.GetEntityState(docRc).HasAnyChange())
                    {
                        if (!await DataContextHelper.DocRcSecurity(docRc).CanReadAsync(cancellationToken))
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                        }
                    }
                }
                else if (refUFolder.KindDoc == KindDocResolution)
                {
                    var resolution = await DataContextHelper.GetEntityByPrimaryKeyAsync<IResolution>(refUFolder.IsnRefDoc, cancellationToken);

                    if (!Context.GetEntityState(resolution).HasAnyChange())
                    {
                        // The resolution security helper is itself obtained asynchronously, which
                        // is why there is a nested await before CanReadAsync.
                        if (!await (await DataContextHelper.ResolutionSecurityAsync(resolution, cancellationToken)).CanReadAsync(cancellationToken))
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                        }
                    }
                }
            }
        }
    }
}
