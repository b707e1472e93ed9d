/*
 * Provides the rights check shared by mutation handlers for entities that belong to a DocRc. No
 * check is made for a new DocRc or for entries without changes. In register save mode every entity
 * needs the register edit right of the original DocRc. Otherwise ArRcValue, RefSend and
 * Acquaintance entities pass, and all others need the general edit right.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public abstract class BaseDocRcMutationLogic : BasePrjDocMutationLogic
{
    public BaseDocRcMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context) { }

    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        if (DocRcState == EntityState.Added)
        {
            return;
        }

        if (!entityEntry.State.HasAnyChange())
        {
            return;
        }

        // In register save mode this right applies to all entity types, including the three exempt
        // below.
        if (Context.IsRcSaveModeRegistr())
        {
            if (!await OriginalDocRcSecurityService.CanEditRegisterAsync(cancellationToken))
            {
                throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_NO_EDIT_REGISTER_RIGHT");
            }
        }
        else
        {
            // These three types pass here. ArRcValueMutationLogic adds its own EditArRcValue check
            // after calling this method.
            if (entityEntry.Entity is IArRcValue
                || entityEntry.Entity is IRefSend
                || entityEntry.Entity is IAcquaintance)
            {
                return;
            }

            // A failure reports the EditRc right name.
            if (!await OriginalDocRcSecurityService.CanEditAsync(cancellationToken))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", CardRightNames.EditRc);
            }
        }
    }
}
