/*
 * Enforces the rules and side effects for creating, editing and deleting a project signing task,
 * on top of the shared visa/sign task logic. ApplyPreLogicAsync loads the task, its stored values,
 * the project card, the executor's department and any linked visa/sign record into fields.
 * CheckRightsAsync then sets three right flags, and ApplyPostLogicAsync validates the change
 * against those flags and the task status. ApplyLogicReverseAsync runs the create, complete,
 * cancel and remove side effects, then registers a process event. The right flags start as true
 * and are only lowered in CheckRightsAsync, so the checks are only meaningful after that method
 * has run.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Briraria.Delo.Platform.Storage.Services.Overrides;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Platform.Storage.Exceptions;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

/// <summary>
/// Логические операторы для задачи подписания документа
/// </summary>
public class PrjSignTaskMutationLogic(IServiceProvider provider, IMiddlewareContext context)
    : PrjVisaSignTaskMutationLogic(provider, context)
{
    /// <summary>
    /// Задача
    /// </summary>
    protected IPrjSignTask PrjSignTask = null!;

    /// <summary>
    /// Данные изначально в базе
    /// </summary>
    protected IPrjSignTask Original = null!;

    /// <summary>
    /// Есть ли право на создание задачи
    /// </summary>
    private bool _isCreateRight = true;

    /// <summary>
    /// Есть ли право, чтобы работать с своими задачами
    /// </summary>
    private bool _isUserTaskRight = true;

    /// <summary>
    /// Есть ли полное право по задачам
    /// </summary>
    private bool _isAllTaskRight = true;


    /// <summary>
    /// Проверка при создании задачи
    /// </summary>
    private void CheckPrjSignTaskCreate()
    {
        // The create right comes from the BpmProcManage tech right read in CheckRightsAsync.
        if (!_isCreateRight)
        {
            throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
        }

        // CurrentDep is set only when the task has an IsnExec, so a task without an executor is
        // rejected here. The message is filled with the card's free number and its date in
        // dd.MM.yyyy form.
        if (CurrentDep == null)
        {
            throw BusinessErrorLoc<BusinessLogicException>("TASK_68", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
        }

        // An executor department whose IsNode is 0 is rejected with TASK_69.
        if (CurrentDep.IsNode == 0)
        {
            throw BusinessErrorLoc<BusinessLogicException>("TASK_69", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
        }
    }
    
    /// <summary>
    /// Guards edits to PlanDate, Note or ApplyEds made without a status change. An edit that also
    /// changes the status skips this check and is handled by the status checks below.
    /// </summary>
    private async Task CheckPrjSignTaskModifiedAsync(EntityEntry entry, CancellationToken cancellationToken = default)
    {
        if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjSignTask.PlanDate),
            nameof(PrjSignTask.Note), nameof(PrjSignTask.ApplyEds))
            && !entry.AnyFieldsChanged(nameof(PrjSignTask.IsnTaskStatus)))
        {
            // Editing these fields needs the full sign-management right, not just the right over
            // one's own tasks.
            if (!_isAllTaskRight)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }

            var statuses = await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken);
            // The status is unchanged in this branch, so the current IsnTaskStatus equals the
            // stored one. A task that already sits in a final status cannot have these fields
            // edited.
            if (statuses.Where(p => p.IsnLclassif == PrjSignTask.IsnTaskStatus && p.IsFinal == 1).Any())
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_71");
            }
        }
    }

    /// <summary>
    /// Проверка взять задачу на выполнение
    /// </summary>
    private void CheckPrjSignTaskTake(EntityEntry entry)
    {
        // Taking a task needs the own-task right, and the stored status must be InWork. For
        // example, InWork to Take passes, while Complete to Take fails with TASK_61.
        if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjSignTask.IsnTaskStatus)))
        {
            if (PrjSignTask.IsnTaskStatus == (long)TaskStatusCode.Take)
            {
                if (!_isUserTaskRight)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_70", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
                // Original is used because PrjSignTask already holds the new status, Take.
                if (Original.IsnTaskStatus != (long)TaskStatusCode.InWork)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_61", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }
    }

    /// <summary>
    /// Проверка отменить задачу
    /// </summary>
    private void CheckPrjSignTaskCancel(EntityEntry entry)
    {
        // Cancelling needs only the full right; the prior status is not checked here.
        if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjSignTask.IsnTaskStatus)))
        {
            if (PrjSignTask.IsnTaskStatus == (long)TaskStatusCode.Cancel)
            {
                if (!_isAllTaskRight)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                }
            }
        }
    }

    /// <summary>
    /// Проверка завершить задачу
    /// </summary>
    private async Task CheckPrjSignTaskCompleteAsync(EntityEntry entry, CancellationToken cancellationToken = default)
    {
        // Completion needs the own-task right, a non-final prior status, a RepDate and a known
        // SignType on the linked record, and that record's person matching the executor.
        if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjSignTask.IsnTaskStatus)))
        {
            if (PrjSignTask.IsnTaskStatus == (long)TaskStatusCode.Complete)
            {
                if (!_isUserTaskRight)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_70", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                var statuses = await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken);
                // Original is used here because the current status is already Complete.
                if (statuses.Where(p => p.IsnLclassif == Original.IsnTaskStatus && p.IsFinal == 1).Any())
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_62", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
                if (PrjVisaSign?.RepDate == null)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_63", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
                if (PrjVisaSign?.SignType == null || PrjVisaSign.SignType == VisaSignSignType.SignTypeUnknown)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_72", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                // This check uses the executor department resolved in ApplyPreLogicAsync, so a
                // record belonging to another person fails with TASK_64.
                if (PrjVisaSign?.DuePerson != CurrentDep.Due)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_64", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }
    }

    /// <summary>
    /// Функция завершения задачи подписания
    /// </summary>
    private async Task PrjSignTaskCompleteAsync(CancellationToken cancellationToken = default)
    {
        // The base entry is the one added in ApplyPreLogicAsync. Its State is the state captured
        // at that point.
        var entry = Entries.FirstOrDefault(p => p.IsBase);
        if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjSignTask.IsnTaskStatus)))
        {
            if (PrjSignTask.IsnTaskStatus == (long)TaskStatusCode.Complete) //Завершить
            {
                // The cabinet folder item is removed only when the caller passed
                // CustomArgumentRemoveFromCabinet; otherwise it stays after completion.
                if (Context.ContainsKey<CustomArgumentRemoveFromCabinet>())
                {
                    await ProcessTaskDeletePrjFolderItemAsync(null, PrjSignTask.IsnPrjVisaSign, default, cancellationToken);
                    await SaveChangesAsync(cancellationToken: cancellationToken);
                }
            }
        }
    }

    /// <summary>
    /// Функция создания задачи подписания
    /// </summary>
    private async Task PrjSignTaskCreateAsync(CancellationToken cancellationToken = default)
    {
        // On creation, this ensures there is a sign-kind visa/sign record for the executor. It
        // links that record to the task and files it in the executor's EDS sign cabinet folder.
        if (Entries.FirstOrDefault(p => p.IsBase).State == EntityState.Added)
        {
            if (PrjVisaSign == null)
            {
                await PrjVisaSignTaskCheckAndAddPrjVisaSignAsync(VisaSignKind.VisaKindSign, CurrentDep!.Due,
                    PrjSignTask.AllowFileChange, cancellationToken: cancellationToken);
            }
            // PrjVisaSign is checked again after the add call, so if it is still null, nothing is
            // linked or filed.
            if (PrjVisaSign != null)
            {
                DataContext.EnsureTracked(PrjSignTask);
                PrjSignTask.IsnPrjVisaSign = PrjVisaSign!.IsnPrjVisaSign;
                // The link is saved before the folder item is created, because that item is
                // created from PrjSignTask.IsnPrjVisaSign.
                await DataContext.SaveChangesAsync(cancellationToken);
                await ProcessTaskCheckAndAddPrjFolderItemAsync(null, PrjSignTask.IsnPrjVisaSign, null, CurrentDep!.IsnCabinet, CabinetFolderKind.CabinetFolderEdsSign, cancellationToken);
                await SaveChangesAsync(cancellationToken: cancellationToken);
            }
        }
    }

    /// <summary>
    /// Функция Отменить задачу
    /// </summary>
    private async Task PrjSignTaskCancelAsync(CancellationToken cancellationToken = default)
    {

        // Cancelling first removes the folder item and saves. It then deletes the visa/sign record
        // and cancels the open child approval tasks.
        var entry = Entries.FirstOrDefault(p => p.IsBase);
        if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjSignTask.IsnTaskStatus)))
        {
            if (PrjSignTask.IsnTaskStatus == (long)TaskStatusCode.Cancel)
            {
                await ProcessTaskDeletePrjFolderItemAsync(null, PrjSignTask.IsnPrjVisaSign, default, cancellationToken);
                await SaveChangesAsync(cancellationToken: cancellationToken);
                await PrjVisaSignTaskDeletePrjVisaSignAsync(PrjSignTask, cancellationToken);

                // Only approval tasks under this task whose status is not final are selected;
                // these are set to status 5, and tasks already in a final status keep their
                // status.
                var prjEndorseTasks = await DataContext.PrjEndorseTasks.Where(p => p.IsnParentTask == PrjSignTask.IsnProcessTask)
                    .Join(DataContext.ProcessTaskStatusCls.Where(p => p.IsFinal == 0),
                        p => p.IsnTaskStatus, s => s.IsnLclassif, (p, s) => p)
                    .ToListAsync(cancellationToken);
                // All child status changes are written in one save, and only when at least one
                // task was found.
                if (prjEndorseTasks.Any()) 
                {
                    foreach(var task in prjEndorseTasks)
                    {
                        task.IsnTaskStatus = (long)TaskStatusCode.Cancel;
                    }
                    await SaveChangesAsync(cancellationToken: cancellationToken);
                }
            }
        }
    }

    /// <summary>
    /// Функция Удалить задачу
    /// </summary>
    private async Task PrjSignTaskRemoveAsync(CancellationToken cancellationToken = default)
    {

        // Deletion has side effects only when CustomArgumentTaskSystemOperation is present. A
        // plain delete leaves the folder item, the visa/sign record and the child tasks as they
        // are.
        if (Entries.FirstOrDefault(p => p.IsBase).State == EntityState.Deleted
            && Context.ContainsKey<CustomArgumentTaskSystemOperation>())
        {
            await ProcessTaskDeletePrjFolderItemAsync(null, PrjSignTask.IsnPrjVisaSign, default, cancellationToken);
            await SaveChangesAsync(cancellationToken: cancellationToken);
            await PrjVisaSignTaskDeletePrjVisaSignAsync(PrjSignTask, cancellationToken);

            // Unlike cancelling, deletion takes every child approval task, whatever its status.
            var prjEndorseTasks = await DataContext.PrjEndorseTasks.Where(p => p.IsnParentTask == PrjSignTask.IsnProcessTask).ToListAsync(cancellationToken);
            if (prjEndorseTasks.Any())
            {
                foreach (var task in prjEndorseTasks)
                {
                    DataContext.SetDeletedState(task);
                }
                // The save carries a CustomArgumentTaskSystemOperation, the same marker this
                // method requires before a delete has side effects.
                await SaveChangesAsync(context => context.AddArgument(new CustomArgumentTaskSystemOperation()), cancellationToken);
            }
        }
    }

    /// <summary>
    /// Fills the fields used by the rights checks, the post-logic checks and the reverse logic. It
    /// also rejects a linked record that belongs to someone other than the executor.
    /// </summary>
    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        await base.ApplyPreLogicAsync(entityEntry, cancellationToken);

        PrjSignTask = (IPrjSignTask)entityEntry.Entity;
        // The stored values are kept so the take and complete checks can compare against the
        // status before this change.
        Original = DataContextHelper.GetOriginalEntity(PrjSignTask);

        // The entry is registered with IsBase set to true; the Entries.FirstOrDefault(p =>
        // p.IsBase) lookups in the reverse-logic methods find it.
        Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues, entityEntry.CurrentValues, false));

        // The project card is found by IsnObj. Its security service is what CheckRightsAsync
        // queries for the read and sign-management rights.
        PrjRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(PrjSignTask.IsnObj, cancellationToken);
        PrjRcSecurityService = DataContextHelper.PrjRcSecurity(PrjRc!);

        var bpmOverride = ServiceProvider.GetRequiredService<IBpmFunctionsOverride>();
        //Запись дополнительных параметров исполнения задачи
        SetInstanceComponentParamExec(PrjSignTask);
        // IsnExec is read only after this call, so the department lookup uses the executor as it
        // stands after role replacement.
        await bpmOverride.ReplaceRoleExecAsync(entityEntry, cancellationToken);

        if (PrjSignTask.IsnExec != null)
        {
            CurrentDep = (await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(PrjSignTask.IsnExec, cancellationToken)).Dep;
        }

        if (PrjSignTask.IsnPrjVisaSign != null)
        {
            var prjVisaSign = await DataContextHelper.GetEntityFromReferenceAsync(PrjSignTask,
                p => p.PrjVisaSign, cancellationToken);
            
            PrjVisaSign = prjVisaSign;    
            // A linked visa/sign record must belong to the executor's Due; otherwise
            // EXEC_NOT_EQUAL is thrown.
            if (PrjVisaSign.DuePerson != CurrentDep!.Due)
            {
                throw new InvalidOperationException(string.Format(SystemErrors.EXEC_NOT_EQUAL,
                    Briraria.Delo.Platform.Storage.Model.Properties.Resources.PrjSignTask_name,
                    Briraria.Delo.Platform.Storage.Model.Properties.Resources.PrjVisaSign_name));
            }
        }

        // A modified task without a linked record is allowed only when it is being cancelled.
        // Added tasks may lack one because PrjSignTaskCreateAsync creates it.
        if (entityEntry.State == EntityState.Modified && PrjSignTask.IsnTaskStatus != (long)TaskStatusCode.Cancel
            && PrjVisaSign == null)
        {
            throw new InvalidOperationException(string.Format(SystemErrors.EXEC_NOT_FOUND, Briraria.Delo.Platform.Storage.Model.Properties.Resources.PrjSignTask_name));
        }
    }

    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        if (!await PrjRcSecurityService.CanReadAsync(cancellationToken))
        {
            throw BusinessErrorLoc<BusinessLogicException>("OTHER_76");
        }

        // The create right comes from a tech right, the own-task right from the SignProject right
        // on the executor's Due, and the full right from the card's CanManageSign.
        _isCreateRight = User.HasTechRight(TechRightDelo.BpmProcManage);

        if (CurrentDep != null)
        {
            _isUserTaskRight = await UserRightsHelperService.HasDeloRightForAsync(AbsoluteRightDelo.SignProject, CurrentDep.Due, cancellationToken);
        }
        else
        {
            // With no executor department, the own-task right is always false, so taking or
            // completing fails with TASK_70.
            _isUserTaskRight = false;
        }

        _isAllTaskRight = await PrjRcSecurityService.CanManageSignAsync(cancellationToken);
    }

    /// <summary>
    /// Deleted entries also reach the else branch. Each of those checks requires the Modified
    /// state, so none of them fires on a delete.
    /// </summary>
    protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
        if (entityEntry.State == EntityState.Added)
        {
            CheckPrjSignTaskCreate();
        }
        else
        {
            await CheckPrjSignTaskModifiedAsync(entityEntry, cancellationToken);
            CheckPrjSignTaskTake(entityEntry);
            CheckPrjSignTaskCancel(entityEntry);
            await CheckPrjSignTaskCompleteAsync(entityEntry, cancellationToken);
        }
    }

    /// <summary>
    /// Each step checks the base entry's state itself: create needs Added, complete and cancel need
    /// Modified with their own status, and remove needs Deleted. So at most one of them acts. The
    /// process event is registered in every case.
    /// </summary>
    public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
    {
        await PrjSignTaskCreateAsync(cancellationToken);
        await PrjSignTaskCompleteAsync(cancellationToken);
        await PrjSignTaskCancelAsync(cancellationToken);
        await PrjSignTaskRemoveAsync(cancellationToken);

        await RegisterProcessEventAsync(PrjSignTask, cancellationToken);
    }
}
