/*
 * Runs the save-time logic for one reference-link record, which joins an owning project or
 * registration card to a linked card or to a free-text reference. ApplyPreLogicAsync captures the
 * link, takes the transient SetTransparentPare value and loads the owning card. CheckRightsAsync
 * then gates the change by the owner's kind, and ApplyPostLogicAsync validates fields, fills
 * LinkedNum, assigns the key and rejects duplicates. ApplyLogicReverseAsync keeps the paired
 * back-link in step and saves the owning card. The fields set in pre-logic are read by every later
 * step, so those steps depend on ApplyPreLogicAsync having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public class RefLinkMutationLogic : BasePrjDocMutationLogic
{
    /// <summary>
    /// The link being saved, taken from the entity entry in ApplyPreLogicAsync.
    /// </summary>
    protected IRefLink RefLink;

    /// <summary>
    /// Database values of the link before this save, loaded only when IsModified is true; the
    /// reverse step uses it to find the paired link by its pre-change keys.
    /// </summary>
    protected IRefLink OriginalRefLink;

    /// <summary>
    /// Set for a Modified entry, and also for an Unchanged entry that carries SetTransparentPare.
    /// </summary>
    protected bool IsModified = false;

    /// <summary>
    /// Requested transparency for the paired link, copied from the entity before the entity's own
    /// field is cleared.
    /// </summary>
    protected long? SetTransparentPare;

    public RefLinkMutationLogic(IServiceProvider provider, IMiddlewareContext context)
        : base(provider, context)
    {
    }

    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
    {
        RefLink = (IRefLink)entityEntry.Entity;
        Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, isBase: true, entityEntry.OriginalValues, entityEntry.CurrentValues));
        // The value is copied first and the entity field is then set to null, so this object holds
        // the request while the entity no longer carries it.
        SetTransparentPare = RefLink.SetTransparentPare;
        RefLink.SetTransparentPare = null;
        // An Unchanged entry with SetTransparentPare still counts as modified, so a request that
        // only touches the paired link's transparency takes the modified paths in the rights and
        // reverse steps.
        if (entityEntry.State == EntityState.Modified || (entityEntry.State == EntityState.Unchanged && SetTransparentPare.HasValue))
        {
            IsModified = true;
        }

        if (IsModified)
        {
            OriginalRefLink = DataContextHelper.GetOriginalEntity(RefLink);
        }

        // Only a project or registration card kind may own a link; any other kind is an
        // invalid-operation error rather than a business error.
        if (!DocPrjHelper.IsPrjRcKindDoc(RefLink.KindDoc) && !DocPrjHelper.IsDocRcKindDoc(RefLink.KindDoc))
        {
            throw new InvalidOperationException(string.Format(SystemErrors.InvalidLinkedKindObj, RefLink.KindDoc));
        }

        // The owning card is loaded by IsnRefDoc; if it is not found, its reference setup is
        // skipped.
        if (DocPrjHelper.IsPrjRcKindDoc(RefLink.KindDoc))
        {
            PrjRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(RefLink.IsnRefDoc, cancellationToken);
            if (PrjRc != null)
            {
                InitPrjRcRefs();
            }
        }
        else
        {
            DocRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IDocRc>(RefLink.IsnRefDoc, cancellationToken);
            if (DocRc != null)
            {
                InitDocRcRefs();
            }
        }

        // A new link with no Transparent value gets 0.
        if (entityEntry.State == EntityState.Added && !RefLink.Transparent.HasValue)
        {
            RefLink.Transparent = 0L;
        }
    }

    /// <summary>
    /// Skipped when the owning card is itself being added or the context is in registration save
    /// mode; otherwise the EditRefLink right is checked against the card's original state.
    /// </summary>
    protected async Task CheckDocRcRightsAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        if (DocRcState != EntityState.Added && !Context.IsRcSaveModeRegistr())
        {
            if (!await OriginalDocRcSecurityService.CanEditAsync(CardRightDelo.EditRefLink, cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.EditRefLink);
            }
        }
    }

    /// <summary>
    /// Returns true when the target cannot be checked, meaning there is no linked ISN or no record
    /// is found. For linked kind 7 it tests read access on a project card, and for any other kind
    /// it tests read access on a registration card.
    /// </summary>
    private async Task<bool> IsLinkedAccessibleAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
    {
        if (RefLink.KindLinkedDoc == 7)
        {
            if (!RefLink.IsnLinkedDoc.HasValue)
            {
                return true;
            }

            IPrjRc prjRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(RefLink.IsnLinkedDoc, cancellationToken);
            if (prjRc == null)
            {
                return true;
            }

            return await DataContextHelper.PrjRcSecurity(prjRc).CanReadAsync(cancellationToken);
        }

        if (!RefLink.IsnLinkedDoc.HasValue)
        {
            return true;
        }

        IDocRc docRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IDocRc>(RefLink.IsnLinkedDoc, cancellationToken);
        if (docRc == null)
        {
            return true;
        }

        var securityService = DataContextHelper.DocRcSecurity(docRc);
        // For a modified link whose stored Transparent was 1, docgroup access alone is enough, and
        // the read check is skipped.
        if (entityEntry.State == EntityState.Modified && Convert.ToInt64(entityEntry.OriginalValues["Transparent"]) == 1 &&
            securityService.HasDocgroupSecurAccess())
        {
            return true;
        }

        return await securityService.CanReadAsync(cancellationToken);
    }

    private async Task CheckDocRcTransparentRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
    {
        // Only added links, or links treated as modified, that have a linked kind are checked.
        if (entityEntry.State != EntityState.Added && !IsModified)
        {
            return;
        }

        if (RefLink.KindLinkedDoc == null)
        {
            return;
        }

        List<IRefLink> refLinkFromPrjList = new List<IRefLink>();
        // When a registration card is being created with the register-from-project argument, the
        // project card's links are loaded so that a matching project link can be found below.
        if (DocRcState == EntityState.Added && Context.TryGetValue<CustomArgumentRegisterDocFromPrj>(out var arg))
        {
            IPrjRc prjRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(arg.isnPrj, cancellationToken);
            refLinkFromPrjList = (await DataContextHelper.GetRefLinkListAsync(prjRc, "IsnPrj", new long?(7L), cancellationToken)).ToList();
        }

        if (entityEntry.State == EntityState.Added)
        {
            // A new link that is neither transparent nor asking for a transparent pair needs no
            // access check.
            if (RefLink.Transparent != 1 && SetTransparentPare != 1)
            {
                return;
            }

            IRefLink linkFromPrj = refLinkFromPrjList.FirstOrDefault((IRefLink p) =>
                p.KindLinkedDoc == RefLink.KindLinkedDoc && p.IsnLinkedDoc == RefLink.IsnLinkedDoc && p.IsnCllink == RefLink.IsnCllink);
            long? transPrj = null;
            if (linkFromPrj != null)
            {
                linkFromPrj.PareLink ??= await DataContextHelper.GetPareRefLinkAsync(linkFromPrj, cancellationToken);
                transPrj = linkFromPrj.PareLink?.Transparent;
            }

            // A check is needed when no matching project link exists, when the project link had
            // Transparent 0 and the new one has 1, or when the project link's pair had 0 and the
            // request is 1. Example: a project link with Transparent 1, a new link with 1 and no
            // request gives false, so no check runs; a project link with 0 gives true.
            bool wasTransparentInPrj = linkFromPrj == null || (linkFromPrj.Transparent == 0 && RefLink.Transparent == 1) || (transPrj == 0 && SetTransparentPare == 1);
            if (wasTransparentInPrj && !(await IsLinkedAccessibleAsync(entityEntry, cancellationToken)))
            {
                throw BusinessErrorLoc<BusinessLogicException>("REF_LINK_NO_ADD_TRANSPARENT_RIGHT");
            }
        }
        else if ((SetTransparentPare == 1 || (RefLink.Transparent == 1 && entityEntry.AnyFieldsChanged("Transparent"))) &&
            !(await IsLinkedAccessibleAsync(entityEntry, cancellationToken)))
        {
            throw BusinessErrorLoc<BusinessLogicException>("REF_LINK_NO_EDIT_TRANSPARENT_RIGHT");
        }
    }

    /// <summary>
    /// For project cards, the read and work-with-project rights are checked only when the project
    /// card itself has no pending change. For registration cards, the edit right and then the
    /// transparency rules are checked.
    /// </summary>
    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
    {
        if (DocPrjHelper.IsPrjRcKindDoc(RefLink.KindDoc))
        {
            if (!PrjRcState.HasAnyChange())
            {
                if (!(await PrjRcSecurityService.CanReadAsync(cancellationToken)))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_76");
                }

                if (!(await PrjRcSecurityService.CanWorkWithPrjAsync(cancellationToken)))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_66");
                }
            }
        }
        else
        {
            await CheckDocRcRightsAsync(cancellationToken);
            await CheckDocRcTransparentRightsAsync(entityEntry, cancellationToken);
        }
    }

    protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
    {
        if (entityEntry.State.IsAddOrUpdate())
        {
            // The link's KindDoc must match its owner: 7 for project cards, or the loaded
            // registration card's KindDoc otherwise.
            ValidateChildKindDoc(entityEntry, "KindDoc", DocPrjHelper.IsPrjRcKindDoc(RefLink.KindDoc) ? 7 : DocRc.KindDoc);
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IRefLink, long?>(RefLink.IsnCllink, "IsnCllink", 0L);
            // A link without a linked ISN is a free-text reference: KindLinkedDoc defaults to 4,
            // any other value is rejected, and LinkedNum must be non-blank.
            if (!RefLink.IsnLinkedDoc.HasValue)
            {
                RefLink.KindLinkedDoc ??= 4L;
                if (RefLink.KindLinkedDoc != 4)
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.REF_LINK_KIND_LINKED_DOC_INVALID, RefLink.KindLinkedDoc));
                }

                if (string.IsNullOrWhiteSpace(RefLink.LinkedNum))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_18", Resources.RefLink_LinkedNum_name);
                }
            }
            else
            {
                // A link with a linked ISN needs a project or registration kind, may not point at
                // its own owner with the same kind, and must leave UrlStr empty.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IRefLink, long?>(RefLink.KindLinkedDoc, "KindLinkedDoc");
                if (!DocPrjHelper.IsPrjRcKindDoc(RefLink.KindLinkedDoc) && !DocPrjHelper.IsDocRcKindDoc(RefLink.KindLinkedDoc))
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.InvalidLinkedKindObj, RefLink.KindLinkedDoc));
                }

                if (RefLink.IsnRefDoc == RefLink.IsnLinkedDoc && RefLink.KindDoc == RefLink.KindLinkedDoc)
                {
                    throw BusinessErrorLoc<BusinessLogicException>((RefLink.KindDoc == 7) ? "OTHER_129" : "DOC_RC_129");
                }

                if (!string.IsNullOrEmpty(RefLink.UrlStr))
                {
                    throw new InvalidOperationException(string.Format(SystemErrors.COLUMN_FILLED_INVALID, Resources.RefLink_UrlStr_name, Resources.RefLink_name));
                }
            }
        }

        // On add, LinkedNum is filled only when it is empty and was not set explicitly. It is
        // built from the target's FreeNum, its date and its docgroup classifier name, and a
        // missing target raises REF_LINK_LINKED_NOT_FOUND.
        if (entityEntry.State == EntityState.Added && string.IsNullOrEmpty(RefLink.LinkedNum) && !RefLink.IsModified(p => p.LinkedNum) && !entityEntry.Property("LinkedNum").IsModified)
        {
            DocgroupCachingService service = ServiceProvider.GetRequiredService<DocgroupCachingService>();
            if (DocPrjHelper.IsPrjRcKindDoc(RefLink.KindLinkedDoc))
            {
                IPrjRc prjRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(RefLink.IsnLinkedDoc, cancellationToken);
                if (prjRc == null)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("REF_LINK_LINKED_NOT_FOUND");
                }

                Docgroup docgroup = await service.GetDocgroupAsync(prjRc.DueDocgroup, cancellationToken);
                RefLink.LinkedNum = DocPrjHelper.GetLinkDescription(prjRc.FreeNum, prjRc.PrjDate, docgroup.DocgroupCl.ClassifName);
            }
            else
            {
                IDocRc docRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IDocRc>(RefLink.IsnLinkedDoc, cancellationToken);
                if (docRc == null)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("REF_LINK_LINKED_NOT_FOUND");
                }

                Docgroup docgroup2 = await service.GetDocgroupAsync(docRc.DueDocgroup, cancellationToken);
                RefLink.LinkedNum = DocPrjHelper.GetLinkDescription(docRc.FreeNum, docRc.DocDate, docgroup2.DocgroupCl.ClassifName);
            }
        }

        if (entityEntry.State == EntityState.Added)
        {
            // The primary key comes from the seq_ref_link sequence, and only for added links,
            // after all validation above has passed.
            RefLink.IsnRefLink = await DataContextHelper.GetSeqAsync("seq_ref_link", cancellationToken);
        }

        if (entityEntry.State.IsAddOrUpdate())
        {
            // Free-text links of kind 4 skip the duplicate test. Other links must be unique on
            // KindDoc, IsnRefDoc, KindLinkedDoc, IsnLinkedDoc and IsnCllink, or OTHER_65 is
            // raised.
            bool hasDuplicateEntries = RefLink.KindLinkedDoc != 4;
            if (hasDuplicateEntries)
            {
                hasDuplicateEntries = await DataContextHelper.EntityHasDoubleValueAsync<IRefLink>(entityEntry, cancellationToken, "KindDoc", "IsnRefDoc", "KindLinkedDoc", "IsnLinkedDoc", "IsnCllink");
            }

            if (hasDuplicateEntries)
            {
                throw BusinessErrorLoc<BusinessLogicException>("OTHER_65");
            }
        }

        // Links owned by a project card also check the card's current flag and its stage.
        if (DocPrjHelper.IsPrjRcKindDoc(RefLink.KindDoc))
        {
            CheckPrjRcCurrentFlag();
            CheckPrjStage(entityEntry);
        }

        // A deleted link that does not exist in the database is detached here.
        await DataContextHelper.DetachEntityIfDeletedAndNotInDbAsync<IRefLink>(entityEntry, cancellationToken);
    }

    public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        MutationEntry first = Entries.First((MutationEntry p) => p.IsBase);
        // Deleting a link also deletes its paired back-link, if one exists, and saves at once.
        if (first.State == EntityState.Deleted && RefLink.IsnLinkedDoc.HasValue && RefLink.KindLinkedDoc.HasValue)
        {
            IRefLink pareRefLink = await DataContextHelper.GetPareRefLinkAsync(RefLink, cancellationToken);
            if (pareRefLink != null)
            {
                DataContext.SetDeletedState(pareRefLink);
                await DataContext.SaveChangesAsync(cancellationToken);
            }
        }
        else if (first.State == EntityState.Added && !Context.ContainsKey<CustomArgumentPareRefLinkSkip>() && RefLink.IsnLinkedDoc.HasValue && RefLink.KindLinkedDoc.HasValue && await DataContextHelper.GetPareRefLinkAsync(RefLink, cancellationToken) == null)
        {
            // For a new link with no existing pair, a pair is built that swaps owner and target:
            // for example, A (kind 7) to B with class C yields B to A with linked kind 7 and class
            // C's IsnPareLink. Its transparency is the requested value, or else the Transparent of
            // the pair class.
            IEnumerable<ILinkCl> linkClList = await Cache.GetOrCreateTableAsync<ILinkCl>(cancellationToken);
            ILinkCl link = linkClList.FirstOrDefault((ILinkCl x) => x.IsnLclassif == RefLink.IsnCllink);
            IRefLink pareRefLink = DataContext.CreateRefLink();
            pareRefLink.IsnRefDoc = RefLink.IsnLinkedDoc.Value;
            pareRefLink.KindLinkedDoc = RefLink.KindDoc;
            pareRefLink.IsnCllink = link.IsnPareLink;
            pareRefLink.IsnLinkedDoc = RefLink.IsnRefDoc;
            pareRefLink.KindDoc = RefLink.KindLinkedDoc.Value;
            if (SetTransparentPare.HasValue)
            {
                pareRefLink.Transparent = SetTransparentPare.Value;
            }
            else
            {
                ILinkCl linkCl = linkClList.FirstOrDefault((ILinkCl x) => x.IsnLclassif == link.IsnPareLink);
                pareRefLink.Transparent = linkCl.Transparent;
            }

            DataContext.SetAddedState(pareRefLink);
            // The nested save adds CustomArgumentPareRefLinkSkip, which makes the add and modify
            // branches here skip whenever this logic runs with that argument present, together
            // with CustomArgumentPrjDocSkipLogic.
            await SaveChangesAsync(delegate(IMiddlewareContext context)
            {
                context.AddArgument(new CustomArgumentPrjDocSkipLogic());
                context.AddArgument(new CustomArgumentPareRefLinkSkip());
            }, cancellationToken);
        }
        else if (IsModified && !Context.ContainsKey<CustomArgumentPareRefLinkSkip>() && RefLink.IsnLinkedDoc.HasValue && RefLink.KindLinkedDoc.HasValue && (SetTransparentPare.HasValue || first.AnyFieldsChanged("IsnCllink")))
        {
            // The pair is found through OriginalRefLink, so a change of link class still locates
            // the pair stored under the old values; its class and transparency are then reset from
            // the link classifier.
            IRefLink pareRefLink = await DataContextHelper.GetPareRefLinkAsync(OriginalRefLink, cancellationToken);
            DataContext.EnsureTracked(pareRefLink);
            IEnumerable<ILinkCl> linkClList = await Cache.GetOrCreateTableAsync<ILinkCl>(cancellationToken);
            ILinkCl link = linkClList.FirstOrDefault((ILinkCl x) => x.IsnLclassif == RefLink.IsnCllink);
            if (SetTransparentPare.HasValue)
            {
                pareRefLink.Transparent = SetTransparentPare.Value;
            }
            else
            {
                ILinkCl linkCl = linkClList.FirstOrDefault((ILinkCl x) => x.IsnLclassif == link.IsnPareLink);
                pareRefLink.Transparent = linkCl.Transparent;
            }

            pareRefLink.IsnCllink = link.IsnPareLink;
            await SaveChangesAsync(delegate(IMiddlewareContext context)
            {
                context.AddArgument(new CustomArgumentPrjDocSkipLogic());
                context.AddArgument(new CustomArgumentPareRefLinkSkip());
            }, cancellationToken);
        }

        // The owning card is saved last, by its kind: the project save for project cards and the
        // registration save for registration cards.
        if (DocPrjHelper.IsPrjRcKindDoc(RefLink.KindDoc))
        {
            await PrjSaveAsync(cancellationToken);
        }
        else if (DocPrjHelper.IsDocRcKindDoc(RefLink.KindDoc))
        {
            await RcSaveAsync(cancellationToken);
        }
    }
}
