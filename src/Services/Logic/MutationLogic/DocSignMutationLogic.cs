/*
 * Validates a signature row that belongs to a document card while it is saved. The pre-logic step
 * casts the tracked entity and resolves its parent card into the inherited DocRc state. The rights
 * step requires edit rights on the stored card unless the card is new or the context is in
 * registration save mode. The post-logic step gives new rows a sequence key, checks the card kind
 * and the signing person, and then runs the kind's mandatory-field rules. The rights and
 * post-logic steps read DocSign, which is only assigned in ApplyPreLogicAsync.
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
    /// <summary>
    /// <see cref="IDocSign"/>
    /// </summary>
    #pragma warning disable S2094
    public class DocSignMutationLogic : BaseDocRcMutationLogic
    #pragma warning restore S2094
    {
        #region Новое состояние объекта

        /// <summary>
        /// Новое состояние объекта
        /// </summary>
        protected IDocSign DocSign;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        public DocSignMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {}
        #endregion

        #region Методы

        /// <summary>
        /// Событие перед операцией
        /// </summary>
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // The cast throws InvalidCastException if the tracked entity is not an IDocSign.
            DocSign = (IDocSign)entityEntry.Entity;

            // Resolves the parent card through the navigation named DocRc; the later checks read
            // DocRc.KindDoc and DocRcState.
            await InitDocRcFromReferenceAsync(nameof(DocRc), DocSign, cancellationToken);
        }

        /// <summary>
        /// Проверка прав
        /// </summary>
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            await base.CheckRightsAsync(entityEntry, cancellationToken);

            // When the parent card is itself being added, or the context reports registration save
            // mode, the edit-right check on the stored card is skipped.
            if (DocRcState == EntityState.Added || Context.IsRcSaveModeRegistr())
            {
                return;
            }

            // The edit right is checked against the card's original state; a refusal raises the
            // NO_RIGHT business error naming the EditRc right.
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
                // Only new rows draw a key from seq_doc_sign; updated rows keep their existing
                // key.
                DocSign.IsnDocSign = await DataContextHelper.GetSeqAsync("seq_doc_sign", cancellationToken);
            }

            // Only adds and updates are validated here; the mandatory-field rule check after this
            // block runs for every state, deleted rows included.
            if (entityEntry.State.IsAddOrUpdate())
            {
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDocRc, long?>(DocRc.KindDoc, nameof(DocRc.KindDoc));
                // The card kind must be present and equal to 3; for example, a card with KindDoc 1
                // fails with TABLE_FILLED_INVALID formatted with the DocExe_name resource.
                if (DocRc.KindDoc != 3)
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.TABLE_FILLED_INVALID, Resources.DocExe_name));
                }
                BasePrjDocMutationLogic.ValidateChildKindDoc(entityEntry, nameof(DocRc.KindDoc), DocRc.KindDoc);

                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDocWho, string>(DocSign.DuePerson, nameof(DocSign.DuePerson));

                // The department is found through the Person reference; a value of IsNode equal to
                // 0 means the reference is not a person and is rejected with
                // DEPARTMENT_NOT_PERSON.
                var department = await DataContextHelper.GetEntityFromReferenceAsync<IDocSign, IDepartment>(DocSign, p => p.Person, cancellationToken);
                if (department.IsNode == 0)
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.DEPARTMENT_NOT_PERSON, Resources.DocSign_DuePerson_name, Resources.DocSign_name));
                }
            }

            //Проверка на обязательные реквизиты для вида
            await ValidateDocMandatoryRulesAsync(entityEntry, "DOCSIGN_M", cancellationToken);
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
