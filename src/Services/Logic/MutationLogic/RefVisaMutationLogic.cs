/*
 * Applies the storage mutation rules for RefVisa records attached to a DocRc card.
 * ApplyPreLogicAsync stores the entity and loads its parent card through the "DocRc" reference.
 * CheckRightsAsync requires edit rights on that card, unless the card is new in this save or
 * registration save mode is on. ApplyPostLogicAsync requires DuePerson and gives new rows a key
 * from seq_ref_visa, and ApplyLogicReverseAsync ends with RcSaveAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Класс предоставляет внутреннюю бизнес-логику при работе со визами регистрации на документ / проект (RefVisa).
    /// </summary>
    public class RefVisaMutationLogic : BaseDocRcMutationLogic
    {
        /// <summary>
        /// Visa row captured by ApplyPreLogicAsync; ApplyPostLogicAsync reads it, so pre-logic must
        /// have run for the same entry.
        /// </summary>
        protected IRefVisa RefVisa;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RefVisaMutationLogic"/>.
        /// </summary>
        /// <param name="provider">Провайдер запросов для инъекции.</param>
        /// <param name="context">Данные промежуточного обработчика для извлечения общих данных запроса.</param>
        public RefVisaMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        /// <inheritdoc />
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            RefVisa = (IRefVisa)entityEntry.Entity;

            await InitDocRcFromReferenceAsync("DocRc", RefVisa, cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            await base.CheckRightsAsync(entityEntry, cancellationToken);

            // Rows of a card that is added in the same save skip the card edit check.
            if (DocRcState == EntityState.Added)
            {
                return;
            }

            if (Context.IsRcSaveModeRegistr())
            {
                return;
            }

            // Outside those two cases, changing a visa counts as editing the card and needs the
            // EditRc right.
            if (!await DocRcSecurityService.CanEditAsync(cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.EditRc);
            }
        }

        /// <inheritdoc />
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // DuePerson is validated in every state, deletes included, and before any key is
            // drawn.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IRefVisa, string>(RefVisa.DuePerson, nameof(RefVisa.DuePerson));

            if (entityEntry.State == EntityState.Added)
            {
                // Only added rows take a new key; existing rows keep their IsnRefVisa.
                RefVisa.IsnRefVisa = await DataContextHelper.GetSeqAsync("seq_ref_visa", cancellationToken);
            }
        }

        /// <inheritdoc />
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // The reverse pass delegates to RcSaveAsync from the base class, with no visa-specific
            // work.
            await RcSaveAsync(cancellationToken);
        }
    }
}
