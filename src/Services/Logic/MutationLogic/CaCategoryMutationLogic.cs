/*
 * Applies the save rules for an ICaCategory entry. ApplyPreLogicAsync caches the entity and its
 * state in fields. CheckRightsAsync requires both the Admin Delo right and the ManageCertificate
 * tech right. ApplyPostLogicAsync takes a key from the seq_ca_category sequence on add and
 * requires CaSerial, CaSubject and IsnEdsCategory on add or update. ApplyLogicReverseAsync
 * receives no entry and reads only the cached fields, so it depends on ApplyPreLogicAsync having
 * run for the entity first.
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
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class CaCategoryMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// Assigned in ApplyPreLogicAsync; the null! initializer only silences the nullable
        /// warning, so it holds null until then.
        /// </summary>
        protected ICaCategory CaCategory = null!;
        /// <summary>
        /// Kept alongside the entity because ApplyLogicReverseAsync gets no EntityEntry to read the
        /// state from.
        /// </summary>
        protected EntityState CaCategoryState;

        public CaCategoryMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            CaCategory = (ICaCategory)entityEntry.Entity;
            CaCategoryState = entityEntry.State;

            return Task.CompletedTask;
        }

        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Права на использование модуля
            if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
            {
                // The Admin check comes first, so a user lacking both rights gets NO_RIGHT rather
                // than CLASSIF_NO_RIGHT.
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
            }

            if (!User.HasTechRight(TechRightDelo.ManageCertificate))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT",
                    Model.Properties.Resources.CaCategory_name);
            }

            return Task.CompletedTask;
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.State == EntityState.Added)
            {
                // The key is assigned only for new rows. On update the stored key stays, and the
                // duplicate query in ApplyLogicReverseAsync uses it to exclude the row itself.
                CaCategory.IsnCaCategory = (await DataContextHelper.GetSeqAsync("seq_ca_category", cancellationToken))!;
            }

            if (entityEntry.State.IsAddOrUpdate())
            {
                ValidationHelper<ResourceManagerWrapperDelo>
                    .ValidateValueRequired<ICaCategory, string>(CaCategory.CaSerial, nameof(CaCategory.CaSerial));
                ValidationHelper<ResourceManagerWrapperDelo>
                    .ValidateValueRequired<ICaCategory, string>(CaCategory.CaSubject, nameof(CaCategory.CaSubject));
                ValidationHelper<ResourceManagerWrapperDelo>
                    .ValidateValueRequired<ICaCategory, long?>(CaCategory.IsnEdsCategory, nameof(CaCategory.IsnEdsCategory), 0L);
            }
        }

        // Комбинации CaSerial+CaSubject в пределах одной подсистемы (IsnEdsCategory) должны быть уникальны
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            if (CaCategoryState.IsAddOrUpdate())
            {
                // Only the first 1024 characters count. For example, two 1500-character serials
                // that differ only after position 1024 are treated as equal.
                var vCaSerial = CaCategory.CaSerial.Length > 1024 ? CaCategory.CaSerial[..1024] : CaCategory.CaSerial;
                var vCaSubject = CaCategory.CaSubject.Length > 1024 ? CaCategory.CaSubject[..1024] : CaCategory.CaSubject;

                // The Substring(0, 1024) on the database columns mirrors the local truncation, so
                // both sides compare the same prefix. The IsnCaCategory inequality stops an
                // updated row from matching itself.
                if (await DataContext.CaCategories.Where(p => p.IsnEdsCategory == CaCategory.IsnEdsCategory &&
                        p.IsnCaCategory != CaCategory.IsnCaCategory && p.CaSerial.Substring(0, 1024) == vCaSerial &&
                        p.CaSubject.Substring(0, 1024) == vCaSubject).AnyAsync(cancellationToken))
                {
                    // Raised only when another row in the same IsnEdsCategory already has the same
                    // serial and subject prefixes.
                    throw BusinessErrorLoc<BusinessLogicException>("CA_CATEGORY_DOUBLE");
                }
            }
        }
    }
}
