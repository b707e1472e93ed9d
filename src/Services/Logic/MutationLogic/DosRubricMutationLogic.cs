/*
 * Handles rubric links on a dossier. Pre-logic casts the entity into a field and loads the linked
 * dossier into the base-class Dossier property. Post-logic requires the dossier reference and the
 * rubric Due when a link is added or updated. WriteProtAsync logs added and deleted links under
 * the dossier's key, with the rubric's classifier name as the comment. Nothing is logged while the
 * dossier itself is still being added, and updates are never logged.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

/// <summary>
/// Мутации для тематики.
/// </summary>
/// <seealso cref="BaseDossierReqsMutationLogic" />
public class DosRubricMutationLogic : BaseDossierReqsMutationLogic
{
    /// <summary>
    /// Set in ApplyPreLogicAsync and read by the post-logic and protocol steps, so pre-logic must
    /// run first.
    /// </summary>
    private IDosRubric _dosRubric;

    /// <inheritdoc />
    public DosRubricMutationLogic(IServiceProvider provider, IMiddlewareContext context)
        : base(provider, context)
    {
    }

    /// <inheritdoc />
    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        _dosRubric = (IDosRubric)entityEntry.Entity;
        var dossier = await this.DataContextHelper.GetEntityFromReferenceAsync(_dosRubric, p => p.Dossier, cancellationToken);
        Dossier = dossier;
    }

    /// <inheritdoc />
    protected override Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // Deletion skips these checks; a removed link needs no required fields.
        if (entityEntry.State.IsAddOrUpdate())
        {
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosRubric, long?, IDossier>(_dosRubric.IsnDossier, _dosRubric.Dossier, nameof(_dosRubric.IsnDossier));
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosRubric, string>(_dosRubric.DueRubric, nameof(_dosRubric.DueRubric));
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    protected override async Task WriteProtAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // если заведено пустое досье в составе пакетного заведения, то досье отвяжется от документа -
        // не протоколируется и не будет возможности что-либо прочитать даже при декодировании
        if (this.DataContext.Entry(Dossier).State == EntityState.Added)
        {
            // No protocol entry is written for a link whose dossier is still new in this save.
            return;
        }

        if (entityEntry.State == EntityState.Added)
        {
            // The rubric is resolved by its Due through the caching service; its classifier name
            // becomes the protocol comment.
            var rubric = await this.DataContextHelper.RubricCachingService.GetRubricAsync(_dosRubric.DueRubric, cancellationToken);
            // On insert the dossier key is passed as a delegate, read when the writer calls it;
            // the delete branch passes the value directly.
            this.ProtWrite.Write(_dosRubric, "DOS", "U", "I", "TEM", getRefIsn: () => Dossier.IsnDossier, operComment: rubric.RubricCl.ClassifName);
        }
        else if (entityEntry.State == EntityState.Deleted)
        {
            var rubric = await this.DataContextHelper.RubricCachingService.GetRubricAsync(_dosRubric.DueRubric, cancellationToken);
            this.ProtWrite.Write(_dosRubric, "DOS", "U", "D", "TEM", Dossier.IsnDossier, operComment: rubric.RubricCl.ClassifName);
        }
    }
}
