/*
 * Runs the save-time rules for a project sign record (PrjVisaSign) on top of the shared visa/sign
 * logic it inherits. On the way in, the pre-logic, rights and date-protection overrides check the
 * current record against its original values, the project card (PrjRc) and its entity state, and
 * flags passed in Context. Failures surface as localized BusinessLogicException keys. After
 * validation and on the reverse pass, it maintains the sign's attached files, completes or cancels
 * the BPM sign task, and may trigger project auto-registration. All hooks share the inherited
 * Entries, Context, PrjVisaSign and OriginalPrjVisaSign.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

public class PrjSignMutationLogic : PrjVisaSignMutationLogic
{
    public PrjSignMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
    {
    }

    private async Task PrjSignCreateOrModifiedAsync(CancellationToken cancellationToken = default)
    {
        // The null-forgiving dereference below assumes a base entry exists; with none,
        // FirstOrDefault yields null and the state check throws NullReferenceException.
        var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

        // Если новая ЭЦП и указано время получения, то сразу считаем подпись выполненной
        // Если изменяется RepDate у существующей ЭЦП, то считаем подпись выполненной
        if (baseEntry!.State.IsAddOrUpdate() && PrjVisaSign.RepDate.HasValue
                                             && baseEntry.AnyFieldsChanged(nameof(PrjVisaSign.RepDate)))
        {
            await DataContextHelper.BpmFunctions.PrjSignTaskCompleteAsync(PrjVisaSign, Context);
        }
    }

    /// <summary>
    /// Удаление ЭЦП
    /// </summary>
    private async Task PrjSignRemoveAsync(CancellationToken cancellationToken = default)
    {
        var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

        // Any state other than Deleted returns at once, so the reverse pass can call this after
        // every save without checking the state itself.
        if (baseEntry!.State != EntityState.Deleted)
        {
            return;
        }

        // Удаление файлов, связанных с ЭЦП
        var refFiles = await DataContext.RefFiles.Where(p => p.RefFileType == 5L 
                                                             && p.IsnObject == PrjVisaSign.IsnPrjVisaSign)
                                               .ToListAsync(cancellationToken);

        // Each matching ref-file record is only marked deleted here; an empty result leaves
        // nothing to mark.
        foreach (var refFile in refFiles)
        {
            DataContext.SetDeletedState(refFile);
        }

        // The file deletions are persisted first; the BPM task cancel and the report removal run
        // only after that save.
        await SaveChangesAsync(cancellationToken: cancellationToken);

        await DataContextHelper.BpmFunctions.PrjSignTaskCancelAsync(PrjVisaSign, Context);

        await RemoveSevReportsAsync(cancellationToken);
    }

    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry,
                                                     CancellationToken cancellationToken = default)
    {
        // Base pre-logic runs before this class's pre-validation, and both use the same entry.
        await base.ApplyPreLogicAsync(entityEntry, cancellationToken);
        await PreValidateAsync(entityEntry, cancellationToken);
    }

    /// <summary>
    /// Sign records take the file-edit setting from the sign-specific system parameter rather than
    /// the base one.
    /// </summary>
    protected override long? PrjAllowFileEdit() => SysParms.PrjAllowSignFileEdit();

    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        await base.CheckRightsAsync(entityEntry, cancellationToken);

        // Both rights are computed up front for every state: SignProject for the record's
        // DuePerson, and manage-sign on the project card.
        var canSign = await UserRightsHelperService.HasDeloRightForAsync(AbsoluteRightDelo.SignProject, PrjVisaSign.DuePerson, cancellationToken);
        var canManageSign = await PrjRcSecurityService.CanManageSignAsync(cancellationToken);

        if (entityEntry.State == EntityState.Added)
        {
            // право на управление ЭЦП тоже должно срабатывать
            if (PrjRcState != EntityState.Added && !canManageSign)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }

            // When SelfVisaSign is on and any signer attribute has a value, adding also needs the
            // SignProject right.
            if (SysParms.SelfVisaSign() && ViserSignerAttributes.Any(p => HasViserSignerValue(PrjVisaSign, p)) && !canSign)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_122");
            }
        }

        if (entityEntry.State == EntityState.Modified)
        {
            // A change limited to Weight is accepted with either the manage-sign or the
            // manage-endorse right.
            if (entityEntry.OnlyFieldsChanged(nameof(PrjVisaSign.Weight)))
            {
                if (!canManageSign && !await PrjRcSecurityService.CanManageEndorseAsync(cancellationToken))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                }
            }
            else if (entityEntry.AnyFieldsChangedExceptOf(ViserSignerAttributes) && !canManageSign)
            {
                // у тех, кто может редактировать, есть право управления ЭЦП,
                // а у тех, кто есть право на управление ЭЦП, canEdit == true
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }

            // Signer-attribute changes need sign or manage-sign. Under SelfVisaSign, the branches
            // below then require SignProject itself, and they cover every combination of the
            // original RepDate, WaitFlag and TermDate.
            if (entityEntry.AnyFieldsChanged(ViserSignerAttributes))
            {
                if (!canSign && !canManageSign)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                }

                if (OriginalPrjVisaSign.RepDate == null
                    && (OriginalPrjVisaSign.WaitFlag == 0
                        || OriginalPrjVisaSign.WaitFlag != 0
                        && OriginalPrjVisaSign.TermDate == null))
                {
                    if (!canSign && SysParms.SelfVisaSign())
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_122");
                    }
                }
                else if (OriginalPrjVisaSign.RepDate == null
                         && OriginalPrjVisaSign.WaitFlag != 0
                         && OriginalPrjVisaSign.TermDate != null)
                {
                    if (!canSign && SysParms.SelfVisaSign())
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_122");
                    }
                }
                else if (OriginalPrjVisaSign.RepDate != null)
                {
                    if (!canSign && SysParms.SelfVisaSign())
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_122");
                    }
                    // For an already-answered original, a protected project stage also blocks the
                    // change. First throws if the stage is absent from the cached classifier.
                    if (SysParms.CheckPrjStageSignProtected(PrjRc.PrjStage))
                    {
                        // Этап выполнения документа защищен от изменений признаков ЭЦП
                        var item = (await Cache.GetOrCreateTableAsync<IPrjStageCl>(cancellationToken)).First(p => p.IsnLclassif == PrjRc.IsnPrjStage);
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_116", item.ClassifName);
                    }
                }

                // With the sign-files argument present, every type-4 file of the project must be
                // readable. For example, with 3 files and 1 unreadable, throwError is true and
                // noRightForAnyFiles is false, which gives TASK_169. With all 3 unreadable it
                // gives TASK_170. An empty list passes.
                if (Context.ContainsKey<CustomArgumentSignFiles>())
                {
                    var refFiles = await DataContextHelper.GetRefFileListAsync(PrjRc, nameof(PrjRc.IsnPrj),
                                                                               4L, cancellationToken);
                    var throwError = false;
                    var noRightForAnyFiles = true;
                    foreach (var file in refFiles)
                    {
                        var canRead = await PrjRcSecurityService.CanReadFileAsync(file, cancellationToken);
                        if (!canRead)
                        {
                            throwError = true;
                        }
                        else
                        {
                            noRightForAnyFiles = false;
                        }
                    }

                    if (throwError)
                    {
                        if (noRightForAnyFiles)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_170");
                        }

                        throw BusinessErrorLoc<BusinessLogicException>("TASK_169");
                    }
                    // The sign's own type-5 files must then all be readable, and the first
                    // unreadable one raises TASK_171.
                    var refFilesSign = await DataContextHelper.GetRefFileListAsync(PrjVisaSign, nameof(PrjVisaSign.IsnPrjVisaSign),
                                                                               5L, cancellationToken);

                    foreach (var file in refFilesSign)
                    {
                        var canRead = await PrjRcSecurityService.CanReadFileAsync(file, cancellationToken);
                        
                        if (!canRead)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_171");
                        }
                    }
                }
            }
        }

        if (entityEntry.State == EntityState.Deleted)
        {
            // Deleting a sign always needs the manage-sign right, whatever else changed.
            if (!canManageSign)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }
        }

        // Under the exec-EDS argument, adding or updating a sign needs manage-sign unless the
        // project card is itself being modified in this save.
        if (PrjRcState != EntityState.Modified
                && Context.ContainsKey<CustomArgumentPrjApplyExecEds>()
                && entityEntry.State.IsAddOrUpdate()
                && !canManageSign)
        {
            throw BusinessErrorLoc<BusinessLogicException>("TASK_117");
        }
    }

    /// <summary>
    /// Проверка защиты даты редактирования документа
    /// </summary>
    protected override async Task CheckVsDateProtectedAsync(CancellationToken cancellationToken = default)
    {
        // TASK_102 is raised whenever the helper reports the record's date as protected.
        if (await DataContextHelper.PrjSignFunctions.PrjVsDateProtectedAsync(PrjVisaSign, cancellationToken))
        {
            throw BusinessErrorLoc<BusinessLogicException>("TASK_102");
        }
    }

    protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        await base.ApplyPostLogicAsync(entityEntry, cancellationToken);

        if (entityEntry.State == EntityState.Added)
        {
            // A new record without SignType gets VisaSignSignType.SignType before validation runs.
            PrjVisaSign.SignType ??= VisaSignSignType.SignType;
        }

        await ValidateAsync(entityEntry, cancellationToken);

        CheckPrjRcCurrentFlag();

        CheckPrjStage(entityEntry);

        if (entityEntry.State.IsAddOrUpdate())
        {
            await DataContextHelper.BpmFunctions.CheckSignTaskIsFinalAsync(PrjVisaSign, cancellationToken);

            // RepDate, taken as a local date, may not precede PrjDate when it is set for the first
            // time, i.e. there is no original or the original had no RepDate. A RepDate one day
            // before PrjDate fails with TASK_98. Later edits of an existing RepDate skip this
            // check.
            if (PrjVisaSign.RepDate.HasValue &&
                PrjVisaSign.RepDate.Value.ToLocalTime().Date < PrjRc.PrjDate &&
                (OriginalPrjVisaSign == null || OriginalPrjVisaSign != null && OriginalPrjVisaSign.RepDate == null))
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_98");
            }

            // A record that has a RepDate cannot keep SignType equal to VisaSignSignType.SignType.
            // So adding with a RepDate but no SignType fails here after the default set above.
            if (PrjVisaSign.RepDate.HasValue && PrjVisaSign.SignType == VisaSignSignType.SignType)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_105");
            }
        }

        // The exec-EDS and EDS rules run before the mandatory-rules check for SIGN_ISN_LIST_M and
        // the file-change flag update.
        await PrjApplyExecEdsLogicAsync(cancellationToken);
        await PrjApplyEdsLogicAsync(cancellationToken);
        await ValidatePrjMandatoryRulesAsync(entityEntry, "SIGN_ISN_LIST_M", cancellationToken);
        CheckIfAllowFileChangeNeedToUpdate();
    }

    public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
    {
        await base.ApplyLogicReverseAsync(cancellationToken);
        // Single throws unless there is exactly one base entry.
        var baseEntry = Entries.Single(p => p.IsBase);

        // Stored signs are removed when the sign-files argument is present or when SignType
        // changed on an existing record.
        if (Context.ContainsKey<CustomArgumentSignFiles>() ||
            baseEntry.State == EntityState.Modified 
            && baseEntry.AnyFieldsChanged(nameof(PrjVisaSign.SignType)))
        {
            // если открепили то, чтобы лишние ссылки не занимали место
            await RemoveSignsAsync(cancellationToken);
        }

        var baseEntry1 = Entries.FirstOrDefault(p => p.IsBase);

        // Value throws if the record has no IsnPrjVisaSign yet, so this step expects the key to be
        // assigned by now.
        await CopyRefFilesFromBufferAsync(PrjVisaSign.IsnPrjVisaSign.Value, 5L, cancellationToken);
        await PrjApplyExecEdsLogicReverseAsync(cancellationToken);
        await PrjApplyEdsLogicReverseAsync(cancellationToken);

        // The project is saved before the sign task is completed or the cancellation path runs.
        await PrjSaveAsync(cancellationToken);

        await PrjSignCreateOrModifiedAsync(cancellationToken);
        await PrjSignRemoveAsync(cancellationToken);

        // При добавлении с указанием даты или при ее изменении вызываем процедуру авторегистрации проекта
        if (baseEntry1!.State == EntityState.Added
            || baseEntry1.State == EntityState.Modified
            && baseEntry1.AnyFieldsChanged(nameof(PrjVisaSign.SignType), nameof(PrjVisaSign.RepDate)))
        {
            if (PrjVisaSign.SignType == VisaSignSignType.Signed)
            {
                if (PrjVisaSign.RepDate != null)
                {
                    PrjAutoReg();
                }
            }
        }
        
         // The child file-change flag is updated last, after every other reverse step.
         await SetAllowFileChangeChildAsync(cancellationToken);
    }
}
