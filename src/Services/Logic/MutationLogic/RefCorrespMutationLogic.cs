/*
 * ApplyPreLogicAsync must run first: it stores the row in RefCorresp, which every later step
 * reads, and binds the card through the row's DocRc reference. CheckRightsAsync skips the
 * edit-right test for a card added in the same save and in registration mode. ApplyPostLogicAsync
 * assigns the key and fills the organization before the required-value check, so a row added with
 * only a contact can still pass.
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
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Save rules for a card's correspondent (RefCorresp): the card's edit right, numbering, the
    /// correspondent's organization and the card's mandatory rule.
    /// </summary>
    public class RefCorrespMutationLogic : BaseDocRcMutationLogic
    {
        /// <summary>
        /// Set by ApplyPreLogicAsync and read by ApplyPostLogicAsync, so the post step depends on
        /// the pre step having run on the same entry.
        /// </summary>
        protected IRefCorresp RefCorresp;

        public RefCorrespMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        /// <inheritdoc />
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            RefCorresp = (IRefCorresp)entityEntry.Entity;

            // The card is reached through the row's "DocRc" reference before any rights check
            // runs.
            await InitDocRcFromReferenceAsync("DocRc", RefCorresp, cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // The base checks run first, and only after they pass do the checks below apply.
            await base.CheckRightsAsync(entityEntry, cancellationToken);

            // A card that is itself being added in this save needs no edit right on it.
            if (DocRcState == EntityState.Added)
            {
                return;
            }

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
                // Only added rows draw a new key from seq_ref_corresp; an updated row keeps its
                // IsnRefCorresp.
                RefCorresp.IsnRefCorresp = await DataContextHelper.GetSeqAsync("seq_ref_corresp", cancellationToken);

                // A correspondent added by its contact only (as the card helper adds it) takes the
                // contact's organization, which the card's term and number are read from.
                if (string.IsNullOrEmpty(RefCorresp.DueOrganiz) && RefCorresp.IsnContact != null)
                {
                    var contact = await DataContextHelper.GetContactAsync(RefCorresp.IsnContact, cancellationToken);
                    // A contact that is missing, or that has no organization, leaves DueOrganiz
                    // null, and the required check below then rejects the row.
                    RefCorresp.DueOrganiz = contact?.OrganizCl?.Due;
                }
            }

            if (entityEntry.State.IsAddOrUpdate())
            {
                // Deleted rows skip this check; added and updated rows must carry DueOrganiz.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IRefCorresp, string>(RefCorresp.DueOrganiz, nameof(RefCorresp.DueOrganiz));
            }

            // The mandatory-rule check for correspondents runs for every state, deletes included.
            await ValidateDocMandatoryRulesAsync(entityEntry, DocDefaultValuesExtensions.CORRESP_M, cancellationToken);
        }

        /// <inheritdoc />
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // The reverse step does nothing but save the card through RcSaveAsync.
            await RcSaveAsync(cancellationToken);
        }
    }
}
