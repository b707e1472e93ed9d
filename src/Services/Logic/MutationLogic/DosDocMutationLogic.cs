/*
 * Applies save-time rules to links between a document and a dossier and records them in the
 * protocol. ApplyPreLogicAsync must run first: it stores the tracked entity in _dosDoc and loads
 * its dossier into the inherited Dossier property, which both later steps read.
 * ApplyPostLogicAsync fills defaults on insert, validates the required fields and rejects a second
 * main document in the same dossier. WriteProtAsync then writes an insert or removal record,
 * unless the dossier itself is new, the delete argument is present, or the card is already marked
 * deleted during a join.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class DosDocMutationLogic : BaseDossierDocsMutationLogic
    {
        /// <summary>
        /// Entity being saved. ApplyPreLogicAsync sets it and the other steps read it, so those
        /// steps must follow it on the same instance.
        /// </summary>
        private IDosDoc _dosDoc;
        #region Инициализация

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="context"></param>
        public DosDocMutationLogic(IServiceProvider provider, IMiddlewareContext context)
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
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            _dosDoc = (IDosDoc)entityEntry.Entity;

            // Loads the dossier through the Dossier reference. WriteProtAsync relies on it both
            // for its added-state check and for the dossier key.
            var dossier = await DataContextHelper.GetEntityFromReferenceAsync<IDosDoc, IDossier>(_dosDoc, p => p.Dossier, cancellationToken);
            Dossier = dossier;
        }

        /// <summary>
        /// Действия после сохранения в БД
        /// </summary>
        /// <param name="entityEntry"></param>
        /// <param name="cancellationToken"></param>
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            if (entityEntry.State.IsAddOrUpdate())
            {
                if(entityEntry.State == EntityState.Added)
                {
                    // On insert an absent main flag becomes 0, so a new link is not main unless
                    // the caller set it. This runs before the required check below, so the check
                    // cannot fail on insert.
                    _dosDoc.MainFlag ??= 0;
                    // When the kind is not given, it is copied from the referenced registration
                    // card, so an omitted KindDoc can still pass the required check.
                    if (_dosDoc.KindDoc == null)
                    {
                        var docRc = await DataContextHelper.GetEntityFromReferenceAsync<IDosDoc, IDocRc>(_dosDoc, p => p.DocRc, cancellationToken);
                        _dosDoc.KindDoc = docRc.KindDoc;

                    }
                }

                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosDoc, long?, IDossier>(_dosDoc.IsnDossier, _dosDoc.Dossier, nameof(_dosDoc.IsnDossier));
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosDoc, long?, IDocRc>(_dosDoc.IsnDoc, _dosDoc.DocRc, nameof(_dosDoc.IsnDoc), 0);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosDoc, long?>(_dosDoc.KindDoc, nameof(_dosDoc.KindDoc));
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosDoc, long?>(_dosDoc.MainFlag, nameof(_dosDoc.MainFlag));

                // MainFlag may only be 0 or 1. For example, 2 is rejected here before the
                // duplicate query runs.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IDosDoc, long?>(_dosDoc.MainFlag, nameof(_dosDoc.MainFlag), 0, 1);

                // Asks whether the value 1 in MainFlag clashes with another entry grouped by the
                // dossier key and reference. A hit raises DOS_DOC_NO_SEVERAL_MAIN, so a dossier
                // keeps at most one main document.
                var exist = await DataContextHelper.EntityHasDoubleValueAsync<IDosDoc>(entityEntry, nameof(_dosDoc.MainFlag),
                    1L, cancellationToken, new[] { nameof(_dosDoc.IsnDossier), nameof(_dosDoc.Dossier) }, new[] { nameof(_dosDoc.MainFlag) });
                if (exist)
                    throw BusinessErrorLoc<BusinessLogicException>("DOS_DOC_NO_SEVERAL_MAIN");
            }

        }

        /// <summary>
        /// Протоколирование
        /// </summary>
        /// <param name="entityEntry"></param>
        /// <param name="cancellationToken"></param>
        protected override async Task WriteProtAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            //Если это добавление дела, то протоколирования не нужно
            if (DataContext.Entry(Dossier).State == EntityState.Added)
                return;

            if (Context.ContainsKey<CustomArgumentDeleteDocRcFromDocDeletedInner>())
                return;

            //Проверить, помечен ли документ на удаление
            //Что должно быть:
            // 1 - CustomArgumentDossierJoinInner
            // 2 - Документ должен быть помечен на удаление;
            if (await CheckIsDelDocAsync(cancellationToken))
                return;

            //Документ в дело
            if (entityEntry.State == EntityState.Added)
            {
                // The card is loaded only to show its free number. For example, FreeNum 15 yields
                // the text "№ 15".
                var docRc = await DataContextHelper.GetEntityFromReferenceAsync<IDosDoc, IDocRc>(_dosDoc, p => p.DocRc, cancellationToken);
                string freeNum = $"№ {docRc.FreeNum}";
                // The dossier key is passed as a lambda, so it is read when ProtWrite evaluates it
                // rather than now. The removal branch below passes the key value directly in the
                // other slot.
                ProtWrite.Write(_dosDoc, "DOS", "U", "I", "STV", null, () => Dossier.IsnDossier, freeNum);
            }
            //Документ из дела
            else if (entityEntry.State == EntityState.Deleted)
            {
                var docRc = await DataContextHelper.GetEntityFromReferenceAsync<IDosDoc, IDocRc>(_dosDoc, p => p.DocRc, cancellationToken);
                string freeNum = $"№ {docRc.FreeNum}";
                ProtWrite.Write(_dosDoc, "DOS", "U", "D", "STV", Dossier.IsnDossier, null, freeNum);
            }
        }

        /// <summary>
        /// Returns true only inside a dossier join when the linked card's DELETED column equals 1.
        /// A missing row, a NULL value or any other number gives false, and the protocol is then
        /// written.
        /// </summary>
        private async Task<bool> CheckIsDelDocAsync(CancellationToken cancellationToken = default)
        {
            if (!Context.ContainsKey<CustomArgumentDossierJoinInner>())
                return false;

            var res = await DataContextHelper.ExecuteScalarAsync($"select DELETED from DOC_RC_ where ISN_DOC = {_dosDoc.IsnDoc}", cancellationToken);

            if (res == null || res is DBNull)
                return false;

            if (Convert.ToInt64(res) == 1)
                return true;

            return false;
        }

        #endregion
    }
}
