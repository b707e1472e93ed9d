/*
 * Validates and normalizes a project record before it is saved. After saving, it clears attribute
 * values that only the record's old due document group defined. OnPreCmplMutationAsync fills the
 * class's shared state: the record, its state, its security services, the original copy, the
 * batch's current version, the version and restore flags, and the single base MutationEntry.
 * OnPostMutationCoreAsync reads that base entry, so the pre hook must run first for the same
 * entity. RestorePrjRcAsync repeats the current-version lookup against the contexts passed to it
 * and caches the result under the same key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;

namespace  Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public partial class PrjRcMutationLogic : BasePrjMutationLogic
    {
        public async Task OnPreCmplMutationAsync(EntityEntry entityEntry, CancellationToken cancellationToken)
        {
            PrjRc = (IPrjRc)entityEntry.Entity;
            PrjRcState = entityEntry.State;
            PrjRcSecurityService = DataContextHelper.PrjRcSecurity(PrjRc);

            // Adds the base entry that OnPostMutationCoreAsync later finds with Single(p =>
            // p.IsBase); if a second base entry were added, that call would throw.
            Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, isBase: true, entityEntry.OriginalValues, entityEntry.CurrentValues, false));

            if (entityEntry.State.IsUpdateOrDelete())
            {
                // The original copy and its security service are set only for updates and deletes;
                // on an add they keep whatever value they already hold.
                OriginalPrjRc = DataContextHelper.GetOriginalEntity(PrjRc);
                OriginalPrjRcSecurityService = DataContextHelper.PrjRcSecurity(OriginalPrjRc);
            }

            // Both required-field checks run before any database read, so a record with a blank
            // DueDocgroup or a Securlevel of zero or less fails without further work.
            if (string.IsNullOrWhiteSpace(PrjRc.DueDocgroup))
            {
                throw new InvalidOperationException(
                    string.Format(SystemErrors.COLUMN_NOT_FILLED, Resources.PrjRc_DueDocgroup_name, Resources.PrjRc_name));
            }

            if (PrjRc.Securlevel <= 0L)
            {
                throw new InvalidOperationException(
                    string.Format(SystemErrors.COLUMN_NOT_FILLED, Resources.PrjRc_Securlevel_name, Resources.PrjRc_name));
            }

            // An added record that already names a batch counts as a new version of that batch.
            _isVersionCreate = entityEntry.State == EntityState.Added && PrjRc.IsnPrjBatch != null;

            // A restore is a Modified entry whose CurrentFlag goes from 0 to 1; the casts read the
            // column's value (a long).
            if (entityEntry.State == EntityState.Modified &&
                (long?)entityEntry.OriginalValues[nameof(IPrjRc.CurrentFlag)] == 0 &&
                (long?)entityEntry.CurrentValues[nameof(IPrjRc.CurrentFlag)] == 1)
            {
                _isRestore = true;
            }

            // Looks up the batch's current version (CurrentFlag 1) for every entry except an add
            // with no batch. SingleOrDefaultAsync gives null when no version is current and throws
            // when more than one is. The result is cached under the batch's key.
            if (entityEntry.State != EntityState.Added || PrjRc.IsnPrjBatch != null)
            {
                LastPrjRc = await DataContext.PrjRcs
                    .AsNoTracking()
                    .Where(p => p.IsnPrjBatch == PrjRc.IsnPrjBatch && p.CurrentFlag == 1)
                    .SingleOrDefaultAsync(cancellationToken);

                DeloContext.SetEntitiesCache(LastPrjRcKey(PrjRc.IsnPrjBatch), LastPrjRc);
            }

            SetExecs();

            if (entityEntry.State == EntityState.Added)
            {
                // Stage defaults apply only to new records and only where the values are unset.
                // This is why the required check below passes for adds that leave IsnPrjStage
                // empty.
                PrjRc.PrjStage ??= 1;
                PrjRc.IsnPrjStage ??= 1;
            }

            if (entityEntry.State.IsAddOrUpdate())
            {
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IPrjRc, long?>(PrjRc.IsnPrjStage, nameof(IPrjRc.IsnPrjStage), 0L);
            }

            if (entityEntry.State == EntityState.Modified)
            {
                var prjStages = await Cache.GetOrCreateTableAsync<IPrjStageCl>(cancellationToken);

                // Keeps PrjStage and IsnPrjStage in step, and a changed PrjStage takes priority.
                // Stage 8 is looked up as stage 7, so PrjStage 8 gets the IsnLclassif of the
                // stage-7 row. Single throws unless exactly one classifier row matches.
                if (entityEntry.AnyFieldsChanged(nameof(IPrjRc.PrjStage)))
                {
                    var prjStage = PrjRc.PrjStage == 8L
                        ? 7L
                        : PrjRc.PrjStage;
                    var maybe = prjStages.Single(p => p.PrjStage == prjStage);
                    PrjRc.IsnPrjStage = maybe.IsnLclassif;
                }
                else if (entityEntry.AnyFieldsChanged(nameof(IPrjRc.IsnPrjStage)))
                {
                    // If only IsnPrjStage changed, PrjStage is taken from the matching classifier
                    // row. Stage 7 is then turned into 8 when DelAfterReg is 1, the reverse of the
                    // mapping above.
                    var maybe = prjStages.Single(p => p.IsnLclassif == PrjRc.IsnPrjStage);
                    PrjRc.PrjStage = maybe.PrjStage;

                    if (PrjRc.PrjStage == 7L && PrjRc.DelAfterReg == 1)
                    {
                        PrjRc.PrjStage = 8L;
                    }
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        public async Task OnPostMutationCoreAsync(EntityEntry entityEntry, CancellationToken cancellationToken)
        {
            // This is the base entry added in OnPreCmplMutationAsync; its original values still
            // hold the previous DueDocgroup.
            var maybe = Entries.Single(p => p.IsBase);
            if (maybe.State == EntityState.Modified && maybe.AnyFieldsChanged(nameof(IPrjRc.DueDocgroup)))
            {
                IArPrjValue arPrjValue = await DataContextHelper
                    .GetEntityFromReferenceAsync<IPrjRc, IArPrjValue>(PrjRc, p => p.ArPrjValue, cancellationToken);

                if (arPrjValue != null)
                {
                    var arDescript = await ServiceProvider.GetRequiredService<ArDescriptCachingService>()
                        .GetOrAddAsync(cancellationToken);

                    var columns = await DataContextHelper.GetDbModelColumnsAsync<IArPrjValue>(cancellationToken);

                    // Здесь надо сбросить значения которые отличаются 
                    if (!_arPrjValueUpdated)
                    {
                        (await DataContextHelper
                            .ArValueHelperAsync(arPrjValue, Docgroup, cancellationToken))
                            .ApplyBaseLogic();
                    }

                    // Loads the old document group using DueDocgroup's original value, so its
                    // attribute list can be compared with the new Docgroup.
                    var prjrcOld = await ServiceProvider.GetRequiredService<DocgroupCachingService>()
                        .GetDocgroupAsync((string)maybe.OriginalValues[nameof(IPrjRc.DueDocgroup)], cancellationToken);

                    // Ensure data context is tracked IArPrjValue
                    DataContext.EnsureTracked(arPrjValue);
                    // Each attribute of the old group that the new group lacks has its column on
                    // arPrjValue set to null, but only if that column exists. For example, if the
                    // old group has attributes A and B and the new group only A, B's column is
                    // cleared and A's is kept.
                    foreach (var arDocgroup in prjrcOld.ArDocgroups)
                    {
                        if (!Docgroup.ArDocgroups.Any(d => arDocgroup.IsnArDescript == d.IsnArDescript))
                        {
                            var arDescriptTemp = arDescript.ArDescriptsById[(long)arDocgroup.IsnArDescript];
                            var arDescriptTempName = arDescriptTemp.ApiName.AsPropertyName(arDescriptTemp.GqlApiName);
                            if (columns.Contains(arDescriptTempName))
                            {
                                arPrjValue[arDescriptTempName] = null;
                            }
                        }
                    }

                    // Saves the cleared columns; the entity was attached to the context just
                    // before the loop.
                    await DataContext.SaveChangesAsync(cancellationToken);

                    arPrjValue = null; // To avoid DbContext reference
                    arDescript = null; // To avoid DbContext reference
                    columns = default; // To avoid DbContext reference
                }
            }
        }

        /// <summary>
        /// Uses the contexts passed in rather than the instance's own. prjRc supplies only the
        /// batch, and the method returns that batch's current version, or null if none.
        /// </summary>
        public async Task<IPrjRc> RestorePrjRcAsync(
            IPrjRc prjRc,
            DeloContext deloContext,
            IDataContext dataContext,
            CancellationToken cancellationToken)
        {
            var lastPrjRc = await dataContext.PrjRcs
                    .AsNoTracking()
                    .Where(p => p.IsnPrjBatch == prjRc.IsnPrjBatch && p.CurrentFlag == 1)
                    .SingleOrDefaultAsync(cancellationToken);

            deloContext.SetEntitiesCache(LastPrjRcKey(prjRc.IsnPrjBatch), lastPrjRc);

            return lastPrjRc;
        }

    }
}
