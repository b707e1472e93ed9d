/*
 * Handles saving of an ArRcValue entity, which hangs directly off a DocRc. Pre-logic loads the
 * DocRc from the entity's reference and refuses deletion. It then copies the DocRc's KindDoc into
 * RcKind, runs the shared ArPrjDoc logic with the DocRc's docgroup, and refuses a second record
 * for the same IsnRc. The rights check skips unchanged entries, runs the base DocRc check, and
 * then asks for the EditArRcValue right on an existing DocRc. The reverse pass saves the DocRc
 * unless ArDetached is set.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Logic.Correctors;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public class ArRcValueMutationLogic : BaseDocRcMutationLogic
{
    public ArRcValueMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context) { }

    /// <summary>
    /// Looks up the docgroup in DocgroupCachingService by DocRc.DueDocgroup, so DocRc must already
    /// be loaded when this is called.
    /// </summary>
    private async Task<Docgroup> GetDocgroupAsync(CancellationToken cancellationToken = default) =>
        await ServiceProvider.GetRequiredService<DocgroupCachingService>().GetDocgroupAsync(DocRc.DueDocgroup, cancellationToken);

    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        var arRcValue = (IArRcValue)entityEntry.Entity;

        // DocRc is read by every later step, so this call must come first.
        await InitDocRcFromReferenceAsync(nameof(DocRc), (Briraria.Platform.Storage.IKeyedEntity)entityEntry.Entity, cancellationToken);

        if (entityEntry.State == EntityState.Deleted)
        {
            throw new InvalidOperationException(Model.Localization.SystemErrors.AR_RC_CANNOT_DELETE);
        }

        // RcKind is always overwritten from the DocRc before ValidateChildKindDoc checks that same
        // property against DocRc.KindDoc.
        arRcValue.RcKind = DocRc.KindDoc;

        ValidateChildKindDoc(entityEntry, nameof(arRcValue.RcKind), DocRc.KindDoc);

        await ApplyArPrjDocLogicAsync(entityEntry, await GetDocgroupAsync(cancellationToken), cancellationToken);

        if (entityEntry.State == EntityState.Added)
        {
            // The duplicate check runs only on insert and queries the database. Any existing row
            // with the same IsnRc makes the insert fail with ENTITY_DOUBLE.
            if (await DataContext.ArRcValues.Where(p => p.IsnRc == arRcValue.IsnRc)
                .AnyAsync(cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_DOUBLE",
                    Model.Properties.Resources.ArRcValue_name);
            }
        }
    }

    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // Unchanged entries skip every check, including the base one.
        if (entityEntry.State == EntityState.Unchanged)
        {
            return;
        }

        await base.CheckRightsAsync(entityEntry, cancellationToken);

        // A new DocRc or register save mode needs nothing beyond the base check.
        if (DocRcState == EntityState.Added || Context.IsRcSaveModeRegistr())
        {
            return;
        }

        // Uses the security service of the original DocRc.
        if (!await OriginalDocRcSecurityService.CanEditAsync(CardRightDelo.EditArRcValue, cancellationToken))
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT",
                Model.Localization.CardRightNames.EditArRcValue);
        }
    }

    public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
    {
        // When ArDetached is set, the DocRc is not saved.
        if (ArDetached)
        {
            return;
        }

        await RcSaveAsync(cancellationToken);
    }
}
