/*
 * Enforces the rules for saving link-type classifier rows, which come in pairs whose IsnPareLink
 * fields point at each other. ApplyPreLogicAsync stores the entity in Link and records it as a
 * mutation entry, and CheckRightsAsync requires the link-types tech right. ApplyPostLogicAsync
 * assigns the key and a self-pairing default on insert, then validates field values.
 * ApplyLogicReverseAsync checks that the partner row agrees and that the link type is unique.
 * Every later step reads Link, so ApplyPreLogicAsync must run before the others.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class LinkClMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// Entity being saved, set in ApplyPreLogicAsync; it stays null until then.
        /// </summary>
        protected ILinkCl Link;

        public LinkClMutationLogic(IServiceProvider serviceProvider, IMiddlewareContext context) : base(serviceProvider, context)
        {
        }

        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            Link = (ILinkCl) entityEntry.Entity;
            // ApplyLogicReverseAsync later reads this entry's state by finding the entry with
            // IsBase set.
            Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues, entityEntry.CurrentValues, false));
            return Task.CompletedTask;
        }

        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            ClassifHelper.ClassifCheckRights(Context, TechRightDelo.LinkTypes);
            return Task.CompletedTask;
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.State == EntityState.Added)
            {
                // New rows always get a fresh key from the seq_classif sequence before any pairing
                // is decided.
                Link.IsnLclassif = await DataContextHelper.GetSeqAsync("seq_classif", cancellationToken);
                var pareLink = await DataContextHelper.GetPareLinkAsync(Link, cancellationToken);
                // Any negative partner id is reduced to 0, so 0 is the single "no partner given"
                // value.
                if (Link.IsnPareLink <= 0)
                {
                    Link.IsnPareLink = 0;
                }

                // With no partner id, no partner navigation and no partner found, the row pairs
                // with itself: a new key of 500 gives IsnPareLink 500.
                if (Link.IsnPareLink == 0 && Link.PareLinkCl == null && pareLink == null)
                {
                    Link.IsnPareLink = (long)Link.IsnLclassif;
                }
            }
            else if (entityEntry.State == EntityState.Modified)
            {
                // Once saved, a row can never be moved to another partner.
                if (entityEntry.AnyFieldsChanged(nameof(Link.IsnPareLink)))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LINK_CL_ISN_PARE_LINK_CHANGE");
                }

                // Transparent is required only on update; on insert it only passes the range check
                // below.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<ILinkCl, long?>(Link.Transparent, nameof(Link.Transparent));
            }

            if (entityEntry.State.IsAddOrUpdate())
            {
                // Transparent is limited to 0 or 1.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<ILinkCl, long?>(Link.Transparent, nameof(Link.Transparent), 0, 1);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(entityEntry, "LinkType");

                if (Link.LinkType != null)
                {
                    var isnLclassif = Link.IsnLclassif;

                    var isnPareLink = Link.IsnPareLink;
                    // A self-paired row may not carry a link type; for example, IsnLclassif 500
                    // with IsnPareLink 500 and a LinkType set is rejected.
                    if ((isnLclassif == isnPareLink))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LINK_CL_LINK_TYPE_EMPTY_EXPECTED");
                    }
                }

                // A typed link needs LinkDir 0 or 1, while an untyped link must leave LinkDir
                // null.
                if (Link.LinkType != null) 
                {
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<ILinkCl, long?>(Link.LinkDir, nameof(Link.LinkDir));
                    ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<ILinkCl, long?>(Link.LinkDir, nameof(Link.LinkDir), 0, 1);
                } 
                else if (Link.LinkDir != null)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LINK_CL_LINK_DIR_EMPTY_EXPECTED");
                }
            }
        }

        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);
            if (baseEntry.State.IsAddOrUpdate())
            {
                // Partner checks apply only to rows paired with another row, not to self-paired
                // ones.
                if (Link.IsnPareLink != Link.IsnLclassif)
                {
                    var pareLink = await DataContextHelper.GetPareLinkAsync(Link, cancellationToken);

                    // The partner must exist and either have no partner of its own yet (0 or
                    // below) or point back at this row.
                    if (pareLink == null || (pareLink.IsnPareLink > 0 && pareLink.IsnPareLink != Link.IsnLclassif))
                    {
                        throw new InvalidOperationException(SystemErrors.LinkClPareNotFound);
                    }

                    // When a new row pairs with an unlinked partner, the partner is linked back
                    // and saved at once; a new row 501 pairing with 500 sets 500's IsnPareLink to
                    // 501.
                    if (baseEntry.State == EntityState.Added && pareLink.IsnPareLink == 0)
                    {
                        DataContext.EnsureTracked(pareLink);
                        pareLink.IsnPareLink = (long)Link.IsnLclassif;
                        await DataContext.SaveChangesAsync(cancellationToken);
                    }

                    // Both rows of a pair must match in Deleted, Protected, LinkType and MedoId.
                    if (Link.Deleted != pareLink.Deleted)
                    {
                        throw new InvalidOperationException(SystemErrors.LinkClPareDeletedMismatch);
                    }

                    if (Link.Protected != pareLink.Protected)
                    {
                        throw new InvalidOperationException(SystemErrors.LinkClPareProtectedMismatch);
                    }

                    if (Link.LinkType != pareLink.LinkType)
                    {
                        throw new InvalidOperationException(SystemErrors.LinkClPareLinkTypeMismatch);
                    }

                    // Because LinkDir is limited to 0 or 1, a typed pair must have one row with 0
                    // and the other with 1.
                    if (Link.LinkType != null && Link.LinkDir == pareLink.LinkDir)
                    {
                        throw new InvalidOperationException(SystemErrors.LinkClPareLinkDirSame);
                    }
                    
                    if (Link.MedoId != pareLink.MedoId)
                    {
                        throw new InvalidOperationException(SystemErrors.LinkClPareMedoIdMismatch);
                    }
                }
                
                // Uniqueness is checked only when the type is new or changed on a row with a
                // partner.
                if (Link.LinkType != null 
                    && (baseEntry.State == EntityState.Added || baseEntry.AnyFieldsChanged(nameof(Link.LinkType))) 
                    && Link.IsnPareLink != 0)
                {
                    // Rows other than this row and its partner must not use the same LinkType, so
                    // each type belongs to at most one pair.
                    if (await DataContext.LinkCls.Where(e => e.LinkType == Link.LinkType && e.IsnLclassif != Link.IsnLclassif && e.IsnLclassif != Link.IsnPareLink).AnyAsync(cancellationToken))
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LINK_CL_LINK_TYPE_NOT_UNIQUE");
                    }
                }
            }
        }
    }
}
