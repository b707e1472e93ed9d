/*
 * Checks rights for changes to the documents of a dossier. A subclass must set Dossier before the
 * check runs; ApplyLogicAsync runs pre-logic first, which allows that. A new dossier needs no
 * check, and the owner always passes. Anyone else needs the edit-documents right, or OTHER_138 is
 * thrown.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public abstract class BaseDossierDocsMutationLogic : BaseMutationLogic
{
    /// <summary>
    /// Must be assigned before CheckRightsAsync, because the check calls DataContext.Entry on it.
    /// </summary>
    protected IDossier Dossier = null!;

    public BaseDossierDocsMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context) { }

    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        if (DataContext.Entry(Dossier).State == EntityState.Added)
        {
            return;
        }

        var security = DataContextHelper.DossierSecurity(Dossier);

        // текущий пользователь - владелец дела
        if (await security.IsOwnerAsync(cancellationToken))
        {
            return;
        }

        // The owner has already returned above, so only non-owners reach this right check.
        if (!await security.CanEditDocsAsync(cancellationToken))
        {
            throw BusinessErrorLoc<BusinessLogicException>("OTHER_138");
        }
    }
}
