/*
 * Handles saving of an ArRubricValue entity, which reaches its DocRc through a RefRubric.
 * Pre-logic loads the RefRubric and then the DocRc, records a MutationEntry, refuses deletion,
 * runs the shared ArPrjDoc logic, and refuses a second record per IsnRefRubric. Pre-logic fills
 * the ArRubricValue and RefRubric fields, which post-logic and the reverse pass read, so it must
 * run first. Post-logic runs the Sstu and Pos checks, sets Sstu defaults on insert, and applies
 * Sstu logic on update. The reverse pass runs Sstu after-logic, then saves the DocRc, then
 * reverses Pos logic.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Logic.Correctors;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public class ArRubricValueMutationLogic : BasePrjDocMutationLogic
{
    /// <summary>
    /// Both fields stay null until ApplyPreLogicAsync assigns them.
    /// </summary>
    protected IArRubricValue ArRubricValue = null!;
    protected IRefRubric RefRubric = null!;

    public ArRubricValueMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context) { }

    private async Task<Docgroup> GetDocgroupAsync(CancellationToken cancellationToken = default) =>
        await ServiceProvider.GetRequiredService<DocgroupCachingService>().GetDocgroupAsync(DocRc.DueDocgroup, cancellationToken);

    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        ArRubricValue = (IArRubricValue)entityEntry.Entity;

        // The RefRubric is resolved through the entity's RefRubric reference with normal cache
        // use.
        RefRubric = await DataContextHelper.GetEntityFromReferenceAsync<IArRubricValue, IRefRubric>(
            ArRubricValue, p => p.RefRubric, cancellationToken, CacheUse.Normal);

        // The DocRc comes from the RefRubric, not from the value entity itself.
        await InitDocRcFromReferenceAsync("DocRc", RefRubric, cancellationToken);

        // The entry is recorded with its original and current values before the delete check, so
        // even a rejected deletion is added to Entries.
        Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State,
            true,
            entityEntry.OriginalValues, entityEntry.CurrentValues, false));

        if (entityEntry.State == EntityState.Deleted)
        {
            throw new InvalidOperationException(Model.Localization.SystemErrors.AR_RUBRIC_CANNOT_DELETE);
        }

        await ApplyArPrjDocLogicAsync(entityEntry, await GetDocgroupAsync(cancellationToken), cancellationToken);

        if (entityEntry.State == EntityState.Added)
        {
            // Duplicates are keyed by IsnRefRubric, not by IsnRc.
            if (await DataContext.ArRubricValues.Where(p => p.IsnRefRubric == ArRubricValue.IsnRefRubric)
                .AnyAsync(cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_DOUBLE",
                    Model.Properties.Resources.ArRubricValue_name);
            }
        }
    }

    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // The base check is not called. A new DocRc or register save mode needs no right;
        // otherwise the EditRefRubric right is checked on DocRcSecurityService.
        if (DocRcState == EntityState.Added || Context.IsRcSaveModeRegistr())
        {
            return;
        }

        if (!await DocRcSecurityService.CanEditAsync(CardRightDelo.EditRefRubric, cancellationToken))
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                Model.Localization.CardRightNames.EditRefRubric);
        }
    }

    protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // Both checks run for every entry state that reaches post-logic.
        await DataContextHelper.SstuFunctions.CheckAfterLogicAsync(ArRubricValue, cancellationToken);

        await DataContextHelper.PosFunctions.CheckAfterLogicAsync(ArRubricValue, cancellationToken);

        if (entityEntry.State == EntityState.Added)
        {
            // Sstu defaults are filled only for a new value.
            await DataContextHelper.SstuFunctions.DefaultSSTUValuesAsync(ArRubricValue, cancellationToken);
        }

        if (entityEntry.State == EntityState.Modified)
        {
            // On update, Sstu logic is skipped when IsAddOrDelete holds for the DocRc state or for
            // the RefRubric's own entry state.
            if (DocRcState.IsAddOrDelete()
                || DataContext.Entry(RefRubric).State.IsAddOrDelete())
                return;

            await DataContextHelper.SstuFunctions.ApplyLogicAsync(ArRubricValue, cancellationToken);
        }
    }

    public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
    {
        // The order is Sstu after-logic, then the DocRc save, then the Pos reversal.
        await DataContextHelper.SstuFunctions.ApplyLogicAfterAsync(ArRubricValue, cancellationToken);

        await RcSaveAsync(cancellationToken);

        await DataContextHelper.PosFunctions.ApplyLogicReverseAsync(ArRubricValue, cancellationToken);
    }
}
