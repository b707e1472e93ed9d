/*
 * Validates a row naming a person on a document card while it is saved. The pre-logic step casts
 * the tracked entity and resolves its parent card into the inherited DocRc state. The rights step
 * requires edit rights on the stored card unless the card is new or the context is in registration
 * save mode. The post-logic step gives new rows a key from seq_doc_who and, for adds and updates,
 * checks the card kind and the person. The mandatory-field rules run for every state. Both later
 * steps read DocWho, which is only assigned in ApplyPreLogicAsync.
 */
using System;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Threading;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class DocWhoMutationLogic : BaseDocRcMutationLogic
    {
        #region Новое состояние объекта

        /// <summary>
        /// Новое состояние объекта
        /// </summary>
        protected IDocWho DocWho;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        public DocWhoMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        { }
        #endregion

        #region Методы

        /// <summary>
        /// Событие перед операцией
        /// </summary>
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // The cast throws InvalidCastException if the tracked entity is not an IDocWho.
            DocWho = (IDocWho)entityEntry.Entity;

            // Resolves the parent card through the navigation named DocRc; DocRcState and
            // DocRc.KindDoc are read by the later steps.
            await InitDocRcFromReferenceAsync(nameof(DocRc), DocWho, cancellationToken);
        }

        /// <summary>
        /// Проверка прав
        /// </summary>
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            await base.CheckRightsAsync(entityEntry, cancellationToken);

            // A new parent card or registration save mode returns before the stored card's edit
            // right is consulted.
            if (DocRcState == EntityState.Added || Context.IsRcSaveModeRegistr())
            {
                return;
            }

            // A refusal raises the NO_RIGHT business error naming the EditRc right.
            if (!await OriginalDocRcSecurityService.CanEditAsync(cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
                        "NO_RIGHT",
                        CardRightNames.EditRc);
            }
        }

        /// <summary>
        /// Событие после операции
        /// </summary>
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.State == EntityState.Added)
            {
                // Only added rows draw a key; updates keep the one they have.
                DocWho.IsnDocWho = await DataContextHelper.GetSeqAsync("seq_doc_who", cancellationToken);
            }

            if (entityEntry.State.IsAddOrUpdate())
            {
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDocRc, long?>(DocRc.KindDoc, nameof(DocRc.KindDoc));
                // Only card kinds 1 and 2 may hold these rows; for example, kind 3 falls to the
                // default branch and fails with TABLE_FILLED_INVALID formatted with the
                // DocWho_name resource.
                switch (DocRc.KindDoc)
                {
                    case 1:
                    case 2:
                        break;
                    default:
                        throw new InvalidOperationException(string.Format(SystemErrors.TABLE_FILLED_INVALID, Resources.DocWho_name));
                }
                // After the local kind check, the entry and card kind go to the shared child-kind
                // validation.
                BasePrjDocMutationLogic.ValidateChildKindDoc(entityEntry, nameof(DocRc.KindDoc), DocRc.KindDoc);

                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDocWho, string>(DocWho.DuePerson, nameof(DocWho.DuePerson));
            }

            //Проверка на обязательные реквизиты для вида
            await ValidateDocMandatoryRulesAsync(entityEntry, "DOCWHO_M", cancellationToken);
        }

        /// <summary>
        /// Обратная логика
        /// </summary>
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // Reversing the change saves the parent card again through RcSaveAsync.
            await RcSaveAsync(cancellationToken);
        }
        #endregion
    }
}
