/*
 * Applies the storage mutation rules for RefSoisp records that belong to a DocRc card.
 * ApplyPreLogicAsync captures the entity and loads its parent card through the "DocRc" reference.
 * CheckRightsAsync then demands edit rights on that card, unless the card itself is new in this
 * save or the request runs in registration save mode. ApplyPostLogicAsync gives new rows a key
 * from seq_ref_soisp and checks the organization and contact, and ApplyLogicReverseAsync hands the
 * final save to RcSaveAsync. The RefSoisp field is shared state, so the pre-logic step must run
 * before the other two for the same entry.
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
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Класс предоставляет внутреннюю бизнес-логику при работе со сведениями о регистрации исходящего уровня
    /// хранения документа (RefSoisp).
    /// </summary>
    public class RefSoispMutationLogic : BaseDocRcMutationLogic
    {
        /// <summary>
        /// Entity being processed; it is set in ApplyPreLogicAsync and read by ApplyPostLogicAsync.
        /// </summary>
        protected IRefSoisp RefSoisp;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RefSoispMutationLogic"/>.
        /// </summary>
        /// <param name="provider">Провайдер запросов для инъекции.</param>
        /// <param name="context">Данные промежуточного обработчика для извлечения общих данных запроса.</param>
        public RefSoispMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        /// <inheritdoc />
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            RefSoisp = (IRefSoisp)entityEntry.Entity;

            await InitDocRcFromReferenceAsync("DocRc", RefSoisp, cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            await base.CheckRightsAsync(entityEntry, cancellationToken);

            // A card that is being added in the same save has no stored rights to check yet, so
            // its child rows pass.
            if (DocRcState == EntityState.Added)
            {
                return;
            }
            
            // Registration save mode also skips the card edit check; the base rights check above
            // has already run by this point.
            if (Context.IsRcSaveModeRegistr())
            {
                return;
            }

            if (!await DocRcSecurityService.CanEditAsync(cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.EditRc);
            }
        }

        /// <inheritdoc />
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.State == EntityState.Added)
            {
                // A key is drawn only for added rows, so updates keep their existing IsnRefSoisp.
                RefSoisp.IsnRefSoisp = await DataContextHelper.GetSeqAsync("seq_ref_soisp", cancellationToken);
            }

            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IRefSoisp, string>(RefSoisp.DueOrganiz, nameof(RefSoisp.DueOrganiz));

            if (RefSoisp.IsnContact.HasValue)
            {
                var contact = await DataContextHelper.GetContactAsync(RefSoisp.IsnContact, cancellationToken);

                // A contact is accepted only when its organization's Due equals DueOrganiz; a
                // contact under any other organization fails the save with a formatted message.
                if (contact.OrganizCl.Due != RefSoisp.DueOrganiz)
                    throw new InvalidOperationException(
                        string.Format(
                            SystemErrors.ORGANIZ_NO_VALID_CONTACT,
                            Resources.RefSoisp_Contact_name,
                            Resources.RefSoisp_name,
                            Resources.RefSoisp_OrganizCl_name));
            }
        }

        /// <inheritdoc />
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            await RcSaveAsync(cancellationToken);
        }
    }
}
