/*
 * Applies business rules when a project visa record (PrjVisaSign) is added, modified or deleted,
 * building on the shared visa and sign mutation logic of the base class. CheckRightsAsync combines
 * the user's visa, endorse-management, sign-management and parent-visa rights, and throws a
 * localized business error when the change is not allowed. ApplyPostLogicAsync sets or checks
 * AllowFileChange against the chain of parent visas, rejects a report date earlier than the
 * project date and runs the shared validations. ApplyLogicReverseAsync then carries out the side
 * effects: removing signatures, restoring buffered files, cascading a deletion to child visas and
 * their file links, and completing or cancelling BPM endorse tasks. The methods share the current
 * PrjVisaSign, its PrjRc and the Entries list, whose base entry supplies the state being applied.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Реализация бизнес логики модификации визы проекта.
    /// </summary>
    public class PrjVisaMutationLogic : PrjVisaSignMutationLogic
    {
        /// <summary>
        /// Инициализация экземпляра <see cref="PrjVisaMutationLogic"/>.
        /// </summary>
        /// <param name="provider">Поставщик сервисов.</param>
        /// <param name="context">Контекст Middleware.</param>
        public PrjVisaMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        /// <summary>
        /// Walks up the chain through DuePersonParent and stops quietly at a visa that has no
        /// parent. When a parent has AllowFileChange 0 and the project is newly added with
        /// IsnPrjBatch set, it sets 0 on the visa passed at that level. Otherwise a parent with 0
        /// raises TASK_126, and a non-zero parent continues the walk one level up. Example: visa 1
        /// under parent 1 under grandparent 0 in an existing project throws at the second level.
        /// </summary>
        private async Task CheckParentAllowFileChangeChildInvalidRecursiveAsync(IPrjVisaSign prjVisaSign, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(prjVisaSign.DuePersonParent))
            {
                return;
            }

            var parentPrjVisaSign = await DataContextHelper.GetParentPrjVisaSignAsync(prjVisaSign, cancellationToken);
            if (parentPrjVisaSign.AllowFileChange == 0)
            {
                // в проекте
                if (DataContext.Entry(PrjRc).State == EntityState.Added && (PrjRc.IsnPrjBatch != null))
                {
                    prjVisaSign.AllowFileChange = 0;
                }
                else
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_126");
                }
            }
            else
            {
                await CheckParentAllowFileChangeChildInvalidRecursiveAsync(parentPrjVisaSign, cancellationToken);
            }
        }

        private async Task CheckParentAllowFileChangeChildInvalidAsync(CancellationToken cancellationToken = default)
        {
            // AllowFileChange is nullable, so only an explicit 0 skips the ancestor check; null
            // goes on to the check like any other non-zero value.
            if (PrjVisaSign.AllowFileChange == 0)
            {
                return;
            }

            await CheckParentAllowFileChangeChildInvalidRecursiveAsync(PrjVisaSign, cancellationToken);
        }

        /// <summary>
        /// The BPM endorse task is completed only when the base entry is added or updated, RepDate
        /// is set and RepDate is among the changed fields, so edits to other fields do not complete
        /// it again.
        /// </summary>
        private async Task PrjVisaCreateOrModifiedAsync(CancellationToken cancellationToken = default)
        {
            var baseMutationEntry = Entries.FirstOrDefault(p => p.IsBase);
            if (baseMutationEntry.State.IsAddOrUpdate())
            {
                if (PrjVisaSign.RepDate.HasValue && baseMutationEntry.AnyFieldsChanged("RepDate"))
                {
                    await DataContextHelper.BpmFunctions.PrjEndorseTaskCompleteAsync(PrjVisaSign, Context);
                }
            }
        }

        /// <summary>
        /// Marks as deleted the visas of the same project whose DuePersonParent equals this visa's
        /// DuePerson, which are its direct children only. Entries already in Deleted state are left
        /// out, so a repeated call does not count them again. The return value tells the caller
        /// whether an extra save is needed.
        /// </summary>
        private async Task<bool> RemoveChildVisaCascadeAsync(IPrjVisaSign prjVisaSign, CancellationToken cancellationToken = default)
        {
            var childPrjVisaSigns = (await DataContextHelper.GetCollectionAsync(PrjRc, p => p.PrjVisaSigns, cancellationToken))
                .Where(v => v.DuePersonParent == prjVisaSign.DuePerson
                    && DataContext.Entry(v).State != EntityState.Deleted).ToList();

            if (childPrjVisaSigns.Count == 0)
            {
                return false;
            }

            foreach (var childPrjVisaSign in childPrjVisaSigns)
            {
                DataContext.SetDeletedState(childPrjVisaSign);
            }

            return true;
        }

        private async Task PrjVisaRemoveAsync(CancellationToken cancellationToken = default)
        {
            // Runs only for a deleted base entry. The order is fixed: children are saved first,
            // then the visa's file links are removed and saved, and only then is the BPM task
            // cancelled and the reports removed.
            var state = Entries.FirstOrDefault(p => p.IsBase).State;
            if (state != EntityState.Deleted)
            {
                return;
            }

            if (await RemoveChildVisaCascadeAsync(PrjVisaSign, cancellationToken))
            {
                // сохраняем, так как внутренний рекурсивный вызов MutationLogic.PrePostLogicAsync(...) выполняется до вызова RemoveCachingTable(...) и не обновит кэш
                await SaveChangesAsync(context =>
                {
                    context.AddArgument(new CustomArgumentDeleteChildPrjVisaSign());
                    context.AddArgument(new CustomArgumentPrjDocSkipLogic());
                }, cancellationToken);
            }

            // Type 5 file links are the ones whose IsnObject is this visa's IsnPrjVisaSign. They
            // are loaded untracked and each is passed to SetDeletedState before the save below.
            foreach (var refFile in await DataContext.RefFiles.Where(p => p.RefFileType == 5 && p.IsnObject == PrjVisaSign.IsnPrjVisaSign).AsNoTracking().ToListAsync(cancellationToken))
            {
                DataContext.SetDeletedState(refFile);
            }

            // Persists the file-link deletions before the endorse task is cancelled.
            await SaveChangesAsync(cancellationToken: cancellationToken);

            await DataContextHelper.BpmFunctions.PrjEndorseTaskCancelAsync(PrjVisaSign, Context);

            await RemoveSevReportsAsync(cancellationToken);
        }

        /// <inheritdoc />
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            await base.ApplyPreLogicAsync(entityEntry, cancellationToken);
            await PreValidateAsync(entityEntry, cancellationToken);
        }

        /// <inheritdoc />
        protected override long? PrjAllowFileEdit() => SysParms.PrjAllowVisaFileEdit();

        /// <inheritdoc />
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            await base.CheckRightsAsync(entityEntry, cancellationToken);

            // All rights are computed up front. canVisaParent is true only when a parent exists
            // and the user holds, for DuePersonParent, the VisaProject right when the parent is a
            // Viser, or the SignProject right otherwise.
            var canVisa = await UserRightsHelperService.HasDeloRightForAsync(AbsoluteRightDelo.VisaProject, PrjVisaSign.DuePerson, cancellationToken);
            var canManageEndorse = await PrjRcSecurityService.CanManageEndorseAsync(cancellationToken);
            var canManageSign = await PrjRcSecurityService.CanManageSignAsync(cancellationToken);
            var canVisaParent = PrjVisaSign.DuePersonParent != null;
            if (canVisaParent)
            {
                var parentPrjVisaSign = await DataContextHelper.GetParentPrjVisaSignAsync(PrjVisaSign, cancellationToken);
                canVisaParent = parentPrjVisaSign.Kind == VisaSignKind.Viser
                    ? await UserRightsHelperService.HasDeloRightForAsync(AbsoluteRightDelo.VisaProject, PrjVisaSign.DuePersonParent, cancellationToken)
                    : await UserRightsHelperService.HasDeloRightForAsync(AbsoluteRightDelo.SignProject, PrjVisaSign.DuePersonParent, cancellationToken);
            }

            // Adding a visa to an existing project needs the manage-endorse right for a top-level
            // visa, or the parent person's right for a child visa. In a newly added project both
            // checks are skipped.
            if (entityEntry.State == EntityState.Added)
            {
                if (PrjRcState != EntityState.Added)
                {
                    if (PrjVisaSign.DuePersonParent == null && !canManageEndorse)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                    }

                    if (PrjVisaSign.DuePersonParent != null && !canVisaParent)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                    }
                }

                // The empty branch exempts a visa with SysNote in a new project whose IsnPrj
                // differs from IsnPrjBatch. Otherwise, when SelfVisaSign is on and any viser or
                // signer attribute already has a value, the user needs the VisaProject right for
                // DuePerson.
                if (PrjVisaSign.SysNote != null
                    && DataContext.Entry(PrjRc).State == EntityState.Added
                    && PrjRc.IsnPrj != PrjRc.IsnPrjBatch)
                {
                    // в проекте
                }
                else
                {
                    if (SysParms.SelfVisaSign() && ViserSignerAttributes.Any(p => HasViserSignerValue(PrjVisaSign, p)) && !canVisa)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_122");
                    }
                }
            }

            if (entityEntry.State == EntityState.Modified)
            {
                // если модифицирован только сортировочный индекс
                if (entityEntry.OnlyFieldsChanged("Weight"))
                {
                    if (!canManageEndorse && !canVisaParent && !canManageSign)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                    }
                }
                else if (entityEntry.AnyFieldsChangedExceptOf(ViserSignerAttributes) && !canManageEndorse && !canVisaParent)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                }

                // Changing viser or signer attributes needs the visa, parent or endorse right.
                // When SelfVisaSign is on, only the user's own VisaProject right is accepted.
                if (entityEntry.AnyFieldsChanged(ViserSignerAttributes))
                {
                    if (!canVisa && !canVisaParent && !canManageEndorse)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                    }

                    if (!canVisa && SysParms.SelfVisaSign())
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_122");
                    }

                    // The stage protection applies only if the visa was already dated before this
                    // change. The error names the stage from the cached classifier, and First
                    // throws if the stage is missing from it.
                    if (OriginalPrjVisaSign.RepDate.HasValue)
                    {
                        if (await DataContextHelper.PrjVisaFunctions.CheckPrjStageVisaProtectedAsync(PrjVisaSign, cancellationToken))
                        {
                            var prjStageCl = (await Cache.GetOrCreateTableAsync<IPrjStageCl>(cancellationToken))
                            .First(p => p.IsnLclassif == PrjRc.IsnPrjStage);
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_116", prjStageCl.ClassifName);
                        }
                    }

                    // When files are signed, the user must be able to read at least one project
                    // file (type 4), if any exist, and every visa file (type 5). Example: with
                    // three project files of which only the second is readable, the first loop
                    // passes; with no project files it is skipped.
                    if (Context.ContainsKey<CustomArgumentSignFiles>())
                    {
                        var refFilesPrj = await DataContextHelper.GetRefFileListAsync(PrjRc, "IsnPrj", 4, cancellationToken);
                        if (refFilesPrj.Any())
                        {
                            // требуется наличие прав только на один из файлов проекта
                            bool throwError = true;
                            foreach (var refFile in refFilesPrj)
                            {
                                if (await PrjRcSecurityService.CanReadFileAsync(refFile, cancellationToken))
                                {
                                    throwError = false;
                                    break;
                                }
                            }

                            if (throwError)
                            {
                                throw BusinessErrorLoc<BusinessLogicException>("TASK_172");
                            }
                        }

                        var refFilesVisaSign = await DataContextHelper.GetRefFileListAsync(PrjVisaSign, "IsnPrjVisaSign", 5, cancellationToken);
                        foreach (var refFile in refFilesVisaSign)
                        {
                            if (!await PrjRcSecurityService.CanReadFileAsync(refFile, cancellationToken))
                            {
                                throw BusinessErrorLoc<BusinessLogicException>("TASK_173");
                            }
                        }
                    }
                }
            }

            // Deleting a visa needs the endorse or parent right, whatever the project state.
            if (entityEntry.State == EntityState.Deleted && !canManageEndorse && !canVisaParent)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }

            // With CustomArgumentPrjApplyExecEds present, adding or updating a visa while the
            // project is not itself Modified needs the manage-endorse right; otherwise TASK_74 is
            // raised.
            if (PrjRcState != EntityState.Modified && Context.ContainsKey<CustomArgumentPrjApplyExecEds>()
                && entityEntry.State.IsAddOrUpdate() && !canManageEndorse)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_74");
            }
        }

        /// <inheritdoc />
        protected override async Task CheckVsDateProtectedAsync(CancellationToken cancellationToken = default)
        {
            if (await DataContextHelper.PrjVisaFunctions.PrjVsDateProtectedAsync(PrjVisaSign, cancellationToken))
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_102");
            }
        }

        /// <inheritdoc />
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Base post-logic runs first, so the checks below see the values it has settled.
            await base.ApplyPostLogicAsync(entityEntry, cancellationToken);

            // выдача визы замещающим ответственным лицом
            if (entityEntry.State == EntityState.Added && !string.IsNullOrEmpty(PrjVisaSign.DuePersonParent))
            {
                // For a child visa being added, a department with no IsnContact inherits the
                // parent's AllowFileChange unless a value was given. A department with IsnContact
                // set forces 0.
                var userContactGroups = (await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(PrjVisaSign.DuePerson, cancellationToken)).Dep.IsnContact;
                if (!userContactGroups.HasValue)
                {
                    if (!PrjVisaSign.AllowFileChange.HasValue)
                    {
                        var parentPrjVisaSign = await DataContextHelper.GetParentPrjVisaSignAsync(PrjVisaSign, cancellationToken);
                        PrjVisaSign.AllowFileChange = parentPrjVisaSign.AllowFileChange;
                    }
                }
                else
                {
                    PrjVisaSign.AllowFileChange = 0;
                }
            }

            // дата визы не может быть раньше даты проекта
            if (entityEntry.State.IsAddOrUpdate())
            {
                // Runs after the inheritance above, so an inherited value is also checked against
                // the ancestors.
                await CheckParentAllowFileChangeChildInvalidAsync(cancellationToken);
                if (PrjVisaSign.RepDate.HasValue)
                {
                    var repDate = PrjVisaSign.RepDate.Value;
                    // Only the local calendar date is compared with PrjDate. Example: 22:00 UTC on
                    // the 9th becomes 01:00 on the 10th on a UTC+3 server, so a project dated the
                    // 10th passes.
                    repDate = repDate.ToLocalTime();
                    if (repDate.Date < PrjRc.PrjDate)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_115");
                    }
                }
            }

            // Validation runs before the stage, EDS and mandatory-rule checks, and
            // CheckIfAllowFileChangeNeedToUpdate runs last, after every other change made here.
            await ValidateAsync(entityEntry, cancellationToken);

            CheckPrjRcCurrentFlag();
            CheckPrjStage(entityEntry);
            await PrjApplyExecEdsLogicAsync(cancellationToken);
            await PrjApplyEdsLogicAsync(cancellationToken);
            await ValidatePrjMandatoryRulesAsync(entityEntry, "VISA_ISN_LIST_M", cancellationToken);

            CheckIfAllowFileChangeNeedToUpdate();
        }

        /// <inheritdoc />
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            await base.ApplyLogicReverseAsync(cancellationToken);

            // Single requires exactly one base entry and throws if there are none or several.
            var baseMutationEntry = Entries.Single(p => p.IsBase);

            // Existing signatures are removed when files are being signed again or when
            // IsnVisaType changed on a modification.
            if (Context.ContainsKey<CustomArgumentSignFiles>() || (baseMutationEntry.State == EntityState.Modified && baseMutationEntry.AnyFieldsChanged("IsnVisaType")))
            {
                // удаляем ЭП
                await RemoveSignsAsync(cancellationToken);
            }

            // копируем присоединенные файлы из буфера обратно в исходные записи
            await CopyRefFilesFromBufferAsync(PrjVisaSign.IsnPrjVisaSign!.Value, 5, cancellationToken);
            // The EDS reverse steps run before removal and creation handling. PrjVisaRemoveAsync
            // and PrjVisaCreateOrModifiedAsync each check the base state, so only one of them acts
            // on a given entry.
            await PrjApplyExecEdsLogicReverseAsync(cancellationToken);
            await PrjApplyEdsLogicReverseAsync(cancellationToken);
            await PrjVisaRemoveAsync(cancellationToken);
            await PrjVisaCreateOrModifiedAsync(cancellationToken);
            await PrjSaveAsync(cancellationToken);

            // Subscribing the user to project file notifications happens only on add or update,
            // and only when CustomArgumentSubscribeToFileChanges is in the context.
            if (Entries.FirstOrDefault(p => p.IsBase).State.IsAddOrUpdate() && Context.ContainsKey<CustomArgumentSubscribeToFileChanges>())
            {
                await DataContextHelper.AddNtfyPrjFilesAsync(PrjVisaSign.IsnPrj!.Value, UserId, 1, 1, cancellationToken);
            }

            // Runs last, after the project has been saved.
            await SetAllowFileChangeChildAsync(cancellationToken);
        }
    }
}
