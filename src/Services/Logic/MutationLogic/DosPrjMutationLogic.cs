/*
 * Governs links between a dossier and a project card. Pre-logic loads the dossier and state into
 * fields. A delete passes the rights check when the project card's own security allows work with
 * it. Post-logic requires both keys and refuses a project that already has a nomenclature value;
 * when a batch card or a newly current version is attached, it removes the link held by the card
 * that GetLastPrjRcAsync returns. ApplyLogicReverseAsync rejects a second link to the same project
 * and links to a non-current version. WriteProtAsync logs insert, update and delete unless the
 * dossier is itself new.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

/// <summary>
/// Мутации для совместных проектов.
/// </summary>
/// <seealso cref="BaseDossierDocsMutationLogic" />
public class DosPrjMutationLogic : BaseDossierDocsMutationLogic
{
    private IDosPrj _dosPrj;
    /// <summary>
    /// Saved in pre-logic because ApplyLogicReverseAsync receives no entry and reads the state from
    /// here instead.
    /// </summary>
    private EntityState _dosPrjState;

    /// <inheritdoc />
    public DosPrjMutationLogic(IServiceProvider provider, IMiddlewareContext context)
        : base(provider, context)
    {
    }

    /// <inheritdoc />
    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        _dosPrj = (IDosPrj)entityEntry.Entity;
        var dossier = await this.DataContextHelper.GetEntityFromReferenceAsync(_dosPrj, p => p.Dossier, cancellationToken);
        // Fills the base-class Dossier property, which WriteProtAsync reads to build the protocol
        // comment and to decide whether to log at all.
        Dossier = dossier;
        _dosPrjState = entityEntry.State;
    }

    /// <inheritdoc />
    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // For a delete, permission on the project card alone is enough and the method returns
        // early; when that fails, or for any other state, the base check decides.
        if (entityEntry.State == EntityState.Deleted)
        {
            var prjRc = await this.DataContextHelper.GetEntityFromReferenceAsync(_dosPrj, p => p.PrjRc, cancellationToken);

            var security = this.DataContextHelper.PrjRcSecurity(prjRc);
            if (await security.CanWorkWithPrjAsync(cancellationToken))
            {
                return;
            }
        }

        await base.CheckRightsAsync(entityEntry, cancellationToken);
    }

    /// <inheritdoc />
    protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        if (entityEntry.State.IsAddOrUpdate())
        {
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosPrj, long?, IDossier>(_dosPrj.IsnDossier, _dosPrj.Dossier, nameof(_dosPrj.IsnDossier));
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IDosPrj, long?>(_dosPrj.IsnPrj, nameof(_dosPrj.IsnPrj), 0);

            // Runs on insert or when IsnPrj changed; an update that keeps the same project skips
            // the lookup.
            if (entityEntry.IsAddedOrAnyFieldsChanged(nameof(_dosPrj.IsnPrj)))
            {
                // Прикрепить к дос. проекту, который уже заполняет документы в прикрепленном проекте - ошибка.
                var prjRc = await this.DataContextHelper.GetEntityFromReferenceAsync(_dosPrj, p => p.PrjRc, cancellationToken);
                // A project card with IsnNomenkl set is refused with OTHER_132.
                if (prjRc.IsnNomenkl.HasValue)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_132");
                }
            }

            if (entityEntry.State == EntityState.Added)
            {
                var prjRc = await this.DataContextHelper.GetEntityFromReferenceAsync(_dosPrj, p => p.PrjRc, cancellationToken);
                var entryPrj = this.DataContext.Entry(prjRc);
                // Two cases trigger cleanup: a card added in this save with IsnPrjBatch set, or a
                // tracked card whose CurrentFlag goes from 0 to 1 in this save. Either way, the
                // earlier card's link is deleted.
                if ((entryPrj.State == EntityState.Added && prjRc.IsnPrjBatch.HasValue)
                    || (entryPrj.State == EntityState.Modified && (long?)entryPrj.OriginalValues[nameof(IPrjRc.CurrentFlag)] == 0 && (long?)entryPrj.CurrentValues[nameof(IPrjRc.CurrentFlag)] == 1))
                {
                    // для пакетного прикрепления
                    var prjRcLast = await PrjRcMutationLogic.GetLastPrjRcAsync(prjRc, this.DataContext, this.DeloContext, cancellationToken);
                    // The earlier card may have no link, in which case nothing is deleted.
                    var dosPrjB = await this.DataContextHelper.GetEntityFromReferenceAsync(prjRcLast, p => p.DosPrj, cancellationToken);
                    if (dosPrjB != null)
                    {
                        // The deletion is marked and saved through a separate scoped data context,
                        // not the one tracking the current entry.
                        await SaveScopedChangesAsync(p =>
                        {
                            p.GetRequiredService<IDataContext>().SetDeletedState(dosPrjB);
                            return Task.CompletedTask;
                        }, cancellationToken: cancellationToken);
                    }
                }
            }
        }
    }

    /// <inheritdoc />
    public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
    {
        // Uses the state captured in pre-logic, so deletions skip both checks.
        if (_dosPrjState.IsAddOrUpdate())
        {
            // Несколько одинаковых закреплений к одному проекту запрещены.
            if (await this.DataContext.DosPrjs.Where(p => p.IsnDosPrj != _dosPrj.IsnDosPrj && p.IsnPrj == _dosPrj.IsnPrj)
                    .AnyAsync(cancellationToken))
            {
                // The link's own row is excluded by IsnDosPrj, so only another link counts: links
                // 5 and 7 both pointing at project 40 make the second one fail.
                throw new InvalidOperationException(SystemErrors.DOSPRJ_DOUBLE_PRJ);
            }

            var prjRc = await this.DataContextHelper.GetEntityFromReferenceAsync(_dosPrj, p => p.PrjRc, cancellationToken);
            var flag = prjRc.CurrentFlag;
            // Any CurrentFlag other than 1, including 0, is refused.
            if (flag != 1)
            {
                // проекты можно закреплять только к актуальным версиям проекта
                throw new InvalidOperationException(SystemErrors.DOSPRJ_ONLY_CURRENT_PRJ);
            }
        }
    }

    /// <inheritdoc />
    protected override Task WriteProtAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        // если заведено пустое досье в составе пакетного заведения, то досье отвяжется от проекта -
        // не протоколируется и не будет возможности что-либо прочитать даже при декодировании
        if (this.DataContext.Entry(Dossier).State == EntityState.Added)
        {
            return Task.CompletedTask;
        }

        if (entityEntry.State == EntityState.Added)
        {
            // The comment holds the dossier's free number and its date in the current culture's
            // short date format ("d"); each branch builds the same text.
            var str = string.Format(ProtMessages.DocNumber, Dossier.FreeNum, Dossier.DossierDate.ToString("d"));
            // On insert the project key is passed as a delegate, read when the writer calls it;
            // update and delete pass the value directly.
            this.ProtWrite.Write(_dosPrj, "P", "I", "I", "DOS", getRefIsn: () => _dosPrj.IsnPrj, operComment: str);
        }
        else if (entityEntry.State == EntityState.Modified)
        {
            var str = string.Format(ProtMessages.DocNumber, Dossier.FreeNum, Dossier.DossierDate.ToString("d"));
            this.ProtWrite.Write(_dosPrj, "P", "U", "U", "DOS", _dosPrj.IsnPrj, operComment: str);
        }
        else if (entityEntry.State == EntityState.Deleted)
        {
            var str = string.Format(ProtMessages.DocNumber, Dossier.FreeNum, Dossier.DossierDate.ToString("d"));
            this.ProtWrite.Write(_dosPrj, "P", "D", "D", "DOS", _dosPrj.IsnPrj, operComment: str);
        }

        // States other than added, modified or deleted write nothing.
        return Task.CompletedTask;
    }
}
