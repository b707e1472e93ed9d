/*
 * Runs the save steps for a reference letter tied to a document registration card. Pre-logic
 * captures the entity and loads its card from the reference. The rights check then guards edits to
 * an existing card, and post-logic assigns a key to new letters and validates the card kind and
 * citizen link. The reverse step saves the card. Once the entity is captured, each stage returns
 * early when the context carries a citizen-deletion argument.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public class RefLetterMutationLogic : BaseDocRcMutationLogic
{
    /// <summary>
    /// Set per entity in ApplyPreLogicAsync and read by ApplyPostLogicAsync, so pre-logic must run
    /// first.
    /// </summary>
    protected IRefLetter RefLetter;

    /// <inheritdoc />
    public RefLetterMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
    {
    }

    /// <inheritdoc />
    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // Captured before the citizen-deletion check, so RefLetter is set on that path too.
        RefLetter = (IRefLetter)entityEntry.Entity;

        if (Context.ContainsKey<CustomArgumentDeleteCitizen>())
        {
            return;
        }

        await InitDocRcFromReferenceAsync("DocRc", RefLetter, cancellationToken);
    }

    /// <inheritdoc />
    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // While a citizen is being deleted the card is not loaded, so no card right is checked.
        if (Context.ContainsKey<CustomArgumentDeleteCitizen>())
        {
            return;
        }

        await base.CheckRightsAsync(entityEntry, cancellationToken);

        // A card being added, or saved in registration mode, skips the edit-right check; only
        // other saves of an existing card need CanEditAsync.
        if (DocRcState == EntityState.Added || Context.IsRcSaveModeRegistr())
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
        if (Context.ContainsKey<CustomArgumentDeleteCitizen>())
        {
            return;
        }

        if (entityEntry.State == EntityState.Added)
        {
            // A new letter gets its key from the seq_ref_letter sequence here, after the rights
            // check has passed.
            RefLetter.IsnRefLetter = await DataContextHelper.GetSeqAsync("seq_ref_letter", cancellationToken);
        }

        if (entityEntry.State.IsAddOrUpdate())
        {
            // Runs for both add and update, so an edited letter must also keep a card kind and a
            // citizen link.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDocRc, long?>(DocRc.KindDoc, nameof(DocRc.KindDoc));
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IDocRc, long?>(DocRc.KindDoc, nameof(DocRc.KindDoc), 2L);
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IRefLetter, long?>(RefLetter.IsnCitizen, nameof(RefLetter.IsnCitizen), 0L);
        }
    }

    /// <inheritdoc />
    public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
    {
        if (Context.ContainsKey<CustomArgumentDeleteCitizen>())
        {
            return;
        }

        // Card changes made by the letter logic are persisted by this save.
        await RcSaveAsync(cancellationToken);
    }
}
