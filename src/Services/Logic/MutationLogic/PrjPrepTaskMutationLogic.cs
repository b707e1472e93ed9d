/*
 * Validates and carries out the save of a project preparation task (IPrjPrepTask) and its
 * competitor rows. ApplyPreLogicAsync fills the shared state first: the entity and its original
 * values, MutationEntry records for the task and its competitors, PrjRc, the parent task and its
 * department, the executor department, and the linked PrjExec. CheckRightsAsync turns that state
 * into four right flags. ApplyPostLogicAsync runs status-transition guards that throw
 * BusinessLogicException. ApplyLogicReverseAsync then applies side effects in a fixed order: it
 * creates, updates or deletes PrjExec, adds or removes cabinet folder items, and cascades statuses
 * to child and parent tasks.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Services.Overrides;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using System.Threading;
using Briraria.Delo.Platform.Storage.Services.Caching;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Класс реализует правила сохранения для сущности <see cref="IPrjPrepTask" />.
    /// </summary>
    public class PrjPrepTaskMutationLogic:ProcessTaskMutationLogic
    {
        #region Поля

        /// <summary>
        /// Текущая задача по подготовке документа на проекте
        /// </summary>
        protected IPrjPrepTask PrjPrepTask;

        /// <summary>
        /// Автоматически сформированная ли-но прав на проект для поручения
        /// </summary>
        protected IPrjExec PrjExec;

        /// <summary>
        /// Оригинальное состояние PrjPrepTask.
        /// </summary>
        protected IPrjPrepTask Original;

        /// <summary>
        /// Изменились ли конкуренты
        /// </summary>
        protected bool IsCompetitorsChange;

        /// <summary>
        /// Изменился ли исполнитель в задачи
        /// </summary>
        protected bool IsExecChange;

        /// <summary>
        /// Изменились права
        /// </summary>
        protected bool IsRightsChange;

        /// <summary>
        /// Имеет ли пользователь право работать с ПД
        /// </summary>
        private bool _isCreateRight = true;

        /// <summary>
        /// Имеет ли пользователь право на родительску задачу
        /// </summary>
        private bool _isParentTaskRight = true;

        /// <summary>
        /// Имеет ли пользователь право на задачу
        /// </summary>
        private bool _isUserTaskRight = true;

        /// <summary>
        /// Имеет ли пользователь право на выдачу прав
        /// </summary>
        private bool _isAllTaskRight = true;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="PrjPrepTaskMutationLogic" />.
        /// </summary>
        /// <param name="provider"><see cref="IServiceProvider" />.</param>
        /// <param name="context"><see cref="IMiddlewareContext" />.</param>
        public PrjPrepTaskMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            :base(provider, context)
        {
        }

        #endregion

        #region Методы (protected)

        /// <summary>
        /// Действия по проверке PrjPrepTask при добавлении.
        /// </summary>
        private async Task CheckPrjPrepTaskDepCheckAsync(CancellationToken cancellationToken = default)
        {
            // _isCreateRight is filled in CheckRightsAsync from the BpmProcManage tech right and
            // keeps its initial true until then; without that right the task is refused before any
            // executor or competitor is looked at.
            if (!_isCreateRight)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }

            // ApplyPreLogicAsync assigns CurrentDep only when IsnExec (the new value, or the
            // original one as fallback) is set, so a non-competitive task with no executor at all
            // ends here with TASK_0 instead of reaching the department checks below.
            if (CurrentDep == null && PrjPrepTask.IsCompetitive == 0)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }

            #region проверка на существования исполнителя

            // The executor department must be a plain node: a department row with IsnContact set,
            // or with IsNode equal to 0, is rejected with TASK_20, formatted with the PrjRc
            // FreeNum and date.
            if (PrjPrepTask.IsCompetitive == 0)
            {
                if (CurrentDep.IsnContact != null || CurrentDep.IsNode == 0)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_20", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }

            #endregion

            // For competitive tasks the same rule is applied to all competitors in one database
            // query: the IsnExec values come from the entity's ProcessTaskCompetitors collection,
            // and if any department whose IsnNode is among them has IsnContact set or IsNode 0,
            // TASK_19 is thrown.
            if (PrjPrepTask.IsCompetitive == 1 &&
                await DataContext.Departments
                    .Where(d => (d.IsnContact != null ||
                                 d.IsNode == 0) &&
                                 PrjPrepTask.ProcessTaskCompetitors.Select(c => c.IsnExec)
                                     .Contains(d.IsnNode))
                    .AnyAsync(cancellationToken))
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_19", PrjRc.FreeNum,
                    PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }

            // At most 1000 competitors are accepted; exactly 1000 passes and 1001 gives TASK_1000.
            if (PrjPrepTask.ProcessTaskCompetitors.Count() > 1000)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_1000");
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask при добавлении.
        /// </summary>
        private async Task CheckPrjPrepTaskCreateAsync(CancellationToken cancellationToken = default)
        {
            // A new top-level task must name an executor: a non-competitive task needs IsnExec (as
            // resolved in ApplyPreLogicAsync), a competitive one needs at least one competitor.
            // Since && binds tighter than ||, the two cases are tested independently, and a task
            // whose IsCompetitive is neither 0 nor 1 passes this check.
            if (IsnExec == null && PrjPrepTask.IsCompetitive == 0 ||
                PrjPrepTask.IsCompetitive == 1 && PrjPrepTask.ProcessTaskCompetitors.Count() == 0)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_17",PrjRc.FreeNum,PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }

            // The presence check comes first, so a task with no executor reports TASK_17 rather
            // than the TASK_0 that the department check would give.
            await CheckPrjPrepTaskDepCheckAsync(cancellationToken);
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask при изменении.
        /// </summary>
        private async Task CheckPrjPrepTaskModifiedAsync(EntityEntry entry,CancellationToken cancellationToken = default)
        {
            // Runs for modified tasks and also for any other entry state when competitor rows
            // changed; IsCompetitorsChange is computed in ApplyPostLogicAsync just before this
            // call, so an added child task with changed competitors enters here too.
            if (entry.State == EntityState.Modified || IsCompetitorsChange)
            {
                // Reassigning the executor of a task in Take passes outright when the user holds
                // ExecProject on CurrentDep, the department of the new executor; the final-status
                // and TASK_16 rules are skipped and IsRightsChange and IsExecChange are not set
                // here, so PrjPrepTaskModifiedAsync does nothing for this save.
                if (entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnExec)) &&
                    PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.Take)
                {
                    if (_isUserTaskRight)
                    {
                        return;
                    }
                }

                // The executor or competitors are revalidated on each modification, because either
                // may be part of the change.
                await CheckPrjPrepTaskDepCheckAsync(cancellationToken);

                // IsRightsChange is set from the six Can* fields whether or not the status also
                // changed; PrjPrepTaskModifiedAsync reads it to rewrite the flags of the existing
                // PrjExec.
                if (entry.AnyFieldsChanged(
                    nameof(PrjPrepTask.CanWorkWithPrj),
                    nameof(PrjPrepTask.CanWorkWithFiles),
                    nameof(PrjPrepTask.CanManageExec),
                    nameof(PrjPrepTask.CanManageEndorse),
                    nameof(PrjPrepTask.CanManageSign),
                    nameof(PrjPrepTask.CanManageProcess)))
                {
                    IsRightsChange = true;
                }

                // The edit rules below cover field edits that are not status transitions; when
                // IsnTaskStatus changed as well, the status-specific checks called from
                // ApplyPostLogicAsync judge the entry instead.
                if ((entry.AnyFieldsChanged(
                        nameof(PrjPrepTask.IsnExec),
                        nameof(PrjPrepTask.PlanDate),
                        nameof(PrjPrepTask.Note),
                        nameof(PrjPrepTask.ApplyEds),
                        nameof(PrjPrepTask.CanWorkWithPrj),
                        nameof(PrjPrepTask.CanWorkWithFiles),
                        nameof(PrjPrepTask.CanManageExec),
                        nameof(PrjPrepTask.CanManageEndorse),
                        nameof(PrjPrepTask.CanManageSign),
                        nameof(PrjPrepTask.CanManageProcess),
                        nameof(PrjPrepTask.AutoCompleteParentTask)
                    ) ||
                    IsCompetitorsChange) &&
                    entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) == false)
                {
                    // IsExecChange is set only for an executor change without a status change;
                    // PrjPrepTaskModifiedAsync uses it to replace the PrjExec and its folder item.
                    if (entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnExec)))
                    {
                        IsExecChange = true;
                    }

                    // Edits are refused for a user with neither manage-exec rights on the PrjRc
                    // nor ExecProject on the parent executor, except on a competitive task that is
                    // still InWork, where the condition in parentheses is false.
                    if(!_isAllTaskRight && !_isParentTaskRight && 
                       (PrjPrepTask.IsCompetitive != 1 ||
                        PrjPrepTask.IsnTaskStatus != (long)TaskStatusCode.InWork))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                    }

                    // The current status is looked up in the cached status classifier; if it is
                    // flagged IsFinal 1 the task can no longer be edited. A status id absent from
                    // the classifier counts as not final.
                    var isFinalStatus = (await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken))
                        .Where(p => p.IsnLclassif == PrjPrepTask.IsnTaskStatus &&
                                    p.IsFinal == 1).Any();
                    if (isFinalStatus)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_16");
                    }

                    // isChildInWork is true only for a task that is InWork and has a parent; only
                    // such tasks may have their executor, competitors or Can* rights changed by an
                    // edit.
                    var isChildInWork = PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.InWork &&
                                        ParentTask != null;

                    // TASK_16 is thrown for an executor, competitor or rights change on anything
                    // but an InWork child, and for an AutoCompleteParentTask change on a task
                    // without a parent. Example: a top-level InWork task whose IsnExec changes has
                    // isChildInWork false and throws; the same change on an InWork child passes.
                    if (entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnExec)) && !isChildInWork ||
                        IsCompetitorsChange && !isChildInWork ||
                        entry.AnyFieldsChanged(
                            nameof(PrjPrepTask.CanWorkWithPrj),
                            nameof(PrjPrepTask.CanWorkWithFiles),
                            nameof(PrjPrepTask.CanManageExec),
                            nameof(PrjPrepTask.CanManageEndorse),
                            nameof(PrjPrepTask.CanManageSign),
                            nameof(PrjPrepTask.CanManageProcess)) && !isChildInWork ||
                        entry.AnyFieldsChanged(nameof(PrjPrepTask.AutoCompleteParentTask)) && ParentTask == null)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_16");
                    }

                    // A child's plan date may not lie before its parent's: a parent PlanDate one
                    // day later than the new child PlanDate makes the comparison true and throws
                    // TASK_16, while equal dates pass. Only a PlanDate change triggers this.
                    if (entry.AnyFieldsChanged(nameof(PrjPrepTask.PlanDate)) &&
                        ParentTask != null &&
                        ParentTask.PlanDate > PrjPrepTask.PlanDate)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_16");
                    }
                }
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask на создания НМ от сотрудника.
        /// </summary>
        private async Task CheckPrjPrepTaskSubordinateCreateAsync(EntityEntry entry,CancellationToken cancellationToken = default)
        {
            // Only newly added child tasks are handled here; ApplyPostLogicAsync sends new
            // top-level tasks to CheckPrjPrepTaskCreateAsync instead.
            if (entry.State != EntityState.Added || ParentTask == null)
            {
                return;
            }

            // Creating a subtask needs ExecProject on the new task's executor department; the flag
            // is false when CurrentDep could not be resolved.
            if (!_isUserTaskRight)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }

            // The new subtask goes through the same right, department and competitor-count checks
            // as a new top-level task.
            await CheckPrjPrepTaskDepCheckAsync(cancellationToken);

            // A child created directly in Take must have its IsnExec equal to the node of
            // CurrentDep, the department resolved from the executor id in ApplyPreLogicAsync.
            if (PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.Take &&
                PrjPrepTask.IsnExec != CurrentDep.IsnNode)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_4", PrjRc.FreeNum,
                    PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }

            // The same executor identity is required for a non-competitive child created InWork;
            // competitive children are checked against the competitor list just below.
            if (PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.InWork &&
                PrjPrepTask.IsCompetitive == 0 &&
                PrjPrepTask.IsnExec != CurrentDep.IsnNode)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_4", PrjRc.FreeNum,
                    PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }

            // The competitor list comes from the MutationEntry records built in
            // ApplyPreLogicAsync, which combine stored rows and the entity's in-memory collection;
            // a competitive child created InWork must list CurrentDep's node among them.
            var processTaskCompetitors = Entries.Get<IProcessTaskCompetitor>().ToList();
            if (PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.InWork &&
                PrjPrepTask.IsCompetitive == 1 &&
                !processTaskCompetitors.Any(c => c.IsnExec == CurrentDep.IsnNode))
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_4", PrjRc.FreeNum,
                    PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }

            // No subtask may be added under a parent whose status is flagged final in the cached
            // classifier.
            if ((await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken))
                .Where(p => p.IsnLclassif == ParentTask.IsnTaskStatus && p.IsFinal == 1).Any())
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_5", PrjRc.FreeNum,
                    PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }

            // An executor may hold only one open subtask per parent: another PrjPrepTask under the
            // same parent, with the same IsnExec and a status joined to a classifier row with
            // IsFinal 0, causes TASK_6. Rows whose status is missing from the classifier drop out
            // of the inner join and are not counted, and a child with null IsnExec skips the
            // check.
            if (PrjPrepTask.IsnExec != null && await DataContext.PrjPrepTasks.Where(p =>
                        p.IsnParentTask == ParentTask.IsnProcessTask &&
                        p.IsnExec == PrjPrepTask.IsnExec &&
                        p.IsnProcessTask != PrjPrepTask.IsnProcessTask)
                    .Join(DataContext.ProcessTaskStatusCls.Where(p => p.IsFinal == 0),
                        p => p.IsnTaskStatus,
                        s => s.IsnLclassif, (p, s) => p).AnyAsync(cancellationToken))
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_6", CurrentDep.ClassifName, PrjRc.FreeNum,
                    PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }

            // The cast throws InvalidCastException if the parent entity does not implement
            // IPrjPrepTask; ApplyPreLogicAsync verifies only its KindObj.
            var parentPrepTask = (IPrjPrepTask)ParentTask;
            // Each of the seven right fields of the child must be less than or equal to the
            // parent's, compared by the numeric order of the stored values; a single larger field
            // is enough for TASK_18.
            if (PrjPrepTask.CanManageEndorse > parentPrepTask.CanManageEndorse ||
                PrjPrepTask.CanManageExec > parentPrepTask.CanManageExec ||
                PrjPrepTask.CanManageProcess > parentPrepTask.CanManageProcess ||
                PrjPrepTask.CanManageSign > parentPrepTask.CanManageSign ||
                PrjPrepTask.CanReadPrjRc > parentPrepTask.CanReadPrjRc ||
                PrjPrepTask.CanWorkWithFiles > parentPrepTask.CanWorkWithFiles ||
                PrjPrepTask.CanWorkWithPrj > parentPrepTask.CanWorkWithPrj)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_18", PrjRc.FreeNum,
                    PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }
        }

        /// <summary>
        /// Действия по проверке PrjTask для изменения статуса Назначена.
        /// </summary>
        private void CheckPrjPrepTaskTake(EntityEntry entry)
        {
            // Guards the move into Take: a modified entry whose status changed and whose new
            // status is Take.
            if (entry.State == EntityState.Modified &&
                entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) &&
                PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.Take)
            {
                // Taking the task requires ExecProject on the executor department, that is, on
                // CurrentDep.
                if (_isUserTaskRight == false)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_4", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                // For a non-competitive task, IsnExec (new value or original fallback) must be the
                // node of CurrentDep itself.
                if (PrjPrepTask.IsCompetitive == 0 &&
                    IsnExec != CurrentDep.IsnNode)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_4", PrjRc.FreeNum,PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                // For a competitive task, CurrentDep must be one of the competitors;
                // PrjPrepTaskTakeAsync later calls First() on the same match, which would throw if
                // none existed.
                var processTaskCompetitors = Entries.Get<IProcessTaskCompetitor>().ToList();
                if (PrjPrepTask.IsCompetitive == 1 &&
                    !processTaskCompetitors.Any(c => c.IsnExec == CurrentDep.IsnNode))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_4", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                // Take is reachable only from InWork; the previous status is read from Original,
                // captured in ApplyPreLogicAsync.
                if (Original.IsnTaskStatus != (long)TaskStatusCode.InWork)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_3", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask для изменения статуса На возврат.
        /// </summary>
        private void CheckPrjPrepTaskReturn(EntityEntry entry)
        {
            // Matches the return of a task: the status becomes InWork and the executor is cleared
            // to null in the same save.
            if (entry.State == EntityState.Modified &&
                entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus))
                && PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.InWork &&
                entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnExec)) &&
                PrjPrepTask.IsnExec == null)
            {
                if (_isUserTaskRight == false)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_4", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                // Because the new IsnExec is null, ApplyPreLogicAsync fell back to
                // Original.IsnExec, so CurrentDep here is the department that held the task, and
                // IsnExec must be its node.
                if (IsnExec != CurrentDep.IsnNode)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_4", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                // Only a task that was in Take can be returned; any other previous status gives
                // TASK_10.
                if (Original.IsnTaskStatus != (long)TaskStatusCode.Take)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_10", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                // Returning is allowed only for competitive tasks; IsCompetitive 0 gives TASK_11.
                if (PrjPrepTask.IsCompetitive == 0)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_11", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask для изменения статуса Передана.
        /// </summary>
        private void CheckPrjPrepTaskTransfer(EntityEntry entry)
        {
            // Matches a transfer: the executor changes from one non-null value to another, with or
            // without a status change.
            if (entry.State == EntityState.Modified &&
                entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnExec)) &&
                Original.IsnExec != null &&
                PrjPrepTask.IsnExec != null)
            {
                // A transfer of an InWork task by a user with manage-exec rights on the PrjRc or
                // ExecProject on the parent executor passes without further checks;
                // PrjPrepTaskTransferAsync has the same early exit.
                if (PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.InWork &&
                    (_isAllTaskRight || _isParentTaskRight))
                {
                    return;
                }

                // Otherwise the user needs ExecProject on CurrentDep, which ApplyPreLogicAsync
                // loaded from the new IsnExec.
                if (_isUserTaskRight == false)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_4", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                // The status tested is the current one, so the transfer must end in Take; TASK_10
                // otherwise.
                if (PrjPrepTask.IsnTaskStatus != (long)TaskStatusCode.Take)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_10", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                // Such a transfer is allowed only for competitive tasks; IsCompetitive 0 gives
                // TASK_11.
                if (PrjPrepTask.IsCompetitive == 0)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_11", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask для изменения статуса Решение принято.
        /// </summary>
        private void CheckPrjPrepTaskComplete(EntityEntry entry)
        {
            // User completion: the save does not carry CustomArgumentTaskSystemOperation, the
            // argument that PrjPrepTaskCompleteParentAsync and PrjPrepTaskCompleteLogicAsync add
            // when they complete tasks themselves.
            if (entry.State == EntityState.Modified &&
                entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) &&
                PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.Complete &&
                !Context.ContainsKey<CustomArgumentTaskSystemOperation>())
            {
                // A child task may be completed only with ExecProject on the parent executor; a
                // top-level task needs ExecProject on its own executor or manage-exec rights on
                // the PrjRc.
                if (ParentTask != null)
                {
                    if (_isParentTaskRight == false)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                    }
                }
                else if (_isUserTaskRight == false && _isAllTaskRight == false)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                }

                // Completion is allowed only from InWork, judged by the original status.
                if (Original.IsnTaskStatus != (long)TaskStatusCode.InWork)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_12", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask для изменения статуса Решение принято с алгоритмом.
        /// </summary>
        private async Task CheckPrjPrepTaskCompleteAlgorithmAsync(EntityEntry entry,CancellationToken cancellationToken = default)
        {
            // System completion skips all rights checks and only refuses when the previous status
            // was already final in the cached classifier, so a final task is not completed twice
            // by a cascade.
            if (entry.State == EntityState.Modified &&
                entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) &&
                PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.Complete &&
                Context.ContainsKey<CustomArgumentTaskSystemOperation>())
            {
                if (
                    (await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken))
                        .Where(p => p.IsnLclassif == Original.IsnTaskStatus &&
                                    p.IsFinal == 1).Any())
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_2", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask на одикатное изменение статуса
        /// </summary>
        private async Task CheckPrjPrepTaskAutoCompleteAsync(EntityEntry entry,
            CancellationToken cancellationToken = default)
        {
            // A move to AutoCompletion has no rights check; like system completion, it fails with
            // TASK_2 only when the previous status was final.
            if (entry.State == EntityState.Modified &&
                entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) &&
                PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.AutoCompletion)
            {
                if (
                    (await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken)).Where(p =>
                        p.IsnLclassif == Original.IsnTaskStatus && p.IsFinal == 1).Any())
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_2", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }


        /// <summary>
        /// Действия по проверке PrjPrepTask для изменения статуса Отменена.
        /// </summary>
        private async Task CheckPrjPrepTaskCancelAsync(EntityEntry entry,
            CancellationToken cancellationToken = default)
        {
            // Cancellation: a child needs ExecProject on the parent executor, a top-level task
            // needs manage-exec rights on the PrjRc, and in both cases the previous status must
            // not be final.
            if (entry.State == EntityState.Modified &&
                entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) &&
                PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.Cancel)
            {
                if (ParentTask != null)
                {
                    if (_isParentTaskRight == false)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                    }
                }
                else if (_isAllTaskRight == false)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                }

                if (
                    (await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken)).Where(p =>
                        p.IsnLclassif == Original.IsnTaskStatus && p.IsFinal == 1).Any())
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_1", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask для изменения статуса На исполнении.
        /// </summary>
        private async Task CheckPrjPrepTaskRecoveryAsync(EntityEntry entry,
            CancellationToken cancellationToken = default)
        {
            // Matches recovery: the status becomes InWork without an executor change, which tells
            // it apart from a return, where the executor is cleared in the same save.
            if (entry.State == EntityState.Modified &&
                entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) &&
                PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.InWork &&
                entry.AnyFieldsChanged(nameof(PrjPrepTask.IsnExec)) == false)
            {
                // Only child tasks can be recovered, and only with ExecProject on the parent
                // executor while the parent's status is not final; a top-level task gives TASK_14.
                if (ParentTask != null)
                {
                    if (_isParentTaskRight == false)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                    }

                    if (
                        (await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken)).Where(p =>
                            p.IsnLclassif == ParentTask.IsnTaskStatus && p.IsFinal == 1).Any())
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_15", PrjRc.FreeNum,
                            PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                }
                else
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_14", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                // Recovery is allowed only from Cancel; any other previous status gives TASK_13.
                if (Original.IsnTaskStatus != (long)TaskStatusCode.Cancel)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_13", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask для удаления дочерней.
        /// </summary>
        private void CheckPrjPrepTaskRemoveChild(EntityEntry entry)
        {
            // User deletion of a task; deletions carrying CustomArgumentTaskSystemOperation skip
            // these checks and are handled by PrjPrepTaskRemoveAsync.
            if (entry.State == EntityState.Deleted && !Context.ContainsKey<CustomArgumentTaskSystemOperation>())
            {
                // Only child tasks can be deleted by a user, with ExecProject on the parent
                // executor or manage-exec rights on the PrjRc; a top-level task gives TASK_9.
                if (ParentTask != null)
                {
                    if (_isParentTaskRight == false && _isAllTaskRight == false)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                    }
                }
                else
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_9", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                // Deletion is allowed only while the task was InWork, judged by the original
                // status.
                if (Original.IsnTaskStatus != (long)TaskStatusCode.InWork)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_8", PrjRc.FreeNum,
                        PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }

        /// <summary>
        /// Проверка на права и добавление ли - нов прав
        /// </summary>
        /// <param name="cancellationToken">Токен отмены.</param>
        /// <returns><see cref="Task" />.</returns>
        private async Task PrjPrepTaskCheckAndAddPrjExecAsync(IDepartment department,CancellationToken cancellationToken = default)
        {
            // Callers pass CurrentDep, which is null when no executor could be resolved; then no
            // PrjExec is created or updated.
            if (department == null)
            {
                return;
            }

            // With no linked PrjExec a new one is created for the department: IsAuthor and IsExec
            // 0, FolderFlag 1, and permission flags mirroring the task's rights.
            if (PrjExec == null)
            {
                PrjExec = DataContext.CreatePrjExec();
                PrjExec.IsnPrj = PrjRc.IsnPrj;
                PrjExec.PrjRc = PrjRc;
                PrjExec.DuePerson = department.Due;
                PrjExec.IsAuthor = 0;
                PrjExec.IsExec = 0;
                // Each Can* flag becomes 1 for any assign type other than None and 0 for None.
                PrjExec.CanManageExec = PrjPrepTask.CanManageExec != PrepTaskRightAssignType.None ? 1 : 0;
                PrjExec.CanManageSign = PrjPrepTask.CanManageSign != PrepTaskRightAssignType.None ? 1 : 0;
                PrjExec.CanManageProcess = PrjPrepTask.CanManageProcess != PrepTaskRightAssignType.None ? 1 : 0;
                PrjExec.CanManageEndorse = PrjPrepTask.CanManageEndorse != PrepTaskRightAssignType.None ? 1 : 0;
                PrjExec.CanWorkWithPrj = PrjPrepTask.CanWorkWithPrj != PrepTaskRightAssignType.None ? 1 : 0;
                PrjExec.CanWorkWithFiles = PrjPrepTask.CanWorkWithFiles != PrepTaskRightAssignType.None ? 1 : 0;
                // CanManageApproval is 1 only when sign, process and endorse are all 1; for
                // example 1, 1, 0 gives a minimum of 0. The three flags were assigned just above,
                // so each Value call finds a value.
                PrjExec.CanManageApproval = Math.Min(Math.Min(PrjExec.CanManageSign.Value, PrjExec.CanManageProcess.Value), PrjExec.CanManageEndorse.Value);
                PrjExec.FolderFlag = 1;


                // The PrjExec is saved through SaveChangesAsync with CustomArgumentLogicFromTask
                // in the nested save's context, before its IsnPrjExec is copied to the task below.
                DataContext.SetAddedState(PrjExec);
                await SaveChangesAsync(context => { context.AddArgument(new CustomArgumentLogicFromTask()); }, cancellationToken);

                // EnsureTracked is called before the link is written, so that the change to
                // PrjPrepTask is picked up by the following DataContext.SaveChangesAsync.
                DataContext.EnsureTracked(PrjPrepTask);
                PrjPrepTask.IsnPrjExec = PrjExec.IsnPrjExec;
                await DataContext.SaveChangesAsync(cancellationToken);
            }
            else if (PrjExec.IsExec == 0 && IsRightsChange)
            {
                // An existing PrjExec is updated only when its IsExec is 0 and IsRightsChange was
                // set by CheckPrjPrepTaskModifiedAsync; the flags are recomputed with the same
                // rules as on creation.
                DataContext.EnsureTracked(PrjExec);
                PrjExec.CanManageExec = PrjPrepTask.CanManageExec != PrepTaskRightAssignType.None ? 1 : 0;
                PrjExec.CanManageSign = PrjPrepTask.CanManageSign != PrepTaskRightAssignType.None ? 1 : 0;
                PrjExec.CanManageProcess = PrjPrepTask.CanManageProcess != PrepTaskRightAssignType.None ? 1 : 0;
                PrjExec.CanManageEndorse = PrjPrepTask.CanManageEndorse != PrepTaskRightAssignType.None ? 1 : 0;
                PrjExec.CanWorkWithPrj = PrjPrepTask.CanWorkWithPrj != PrepTaskRightAssignType.None ? 1 : 0;
                PrjExec.CanWorkWithFiles = PrjPrepTask.CanWorkWithFiles != PrepTaskRightAssignType.None ? 1 : 0;
                PrjExec.CanManageApproval = Math.Min(Math.Min(PrjExec.CanManageSign.Value, PrjExec.CanManageProcess.Value), PrjExec.CanManageEndorse.Value);

                await SaveChangesAsync(context => { context.AddArgument(new CustomArgumentLogicFromTask()); }, cancellationToken);
            }


        }

        /// <summary>
        /// Удаление прав
        /// </summary>
        /// <param name="cancellationToken">Токен отмены.</param>
        /// <returns><see cref="Task" />.</returns>
        private async Task PrjPrepTaskDeleteRightsAsync(CancellationToken cancellationToken = default)
        {
            // Without a linked PrjExec there is nothing to remove.
            if (PrjExec == null)
            {
                return;
            }

            // The task's link is cleared and saved first, so the task no longer references the
            // PrjExec row when that row is deleted.
            DataContext.EnsureTracked(PrjPrepTask);
            PrjPrepTask.IsnPrjExec = null;
            await DataContext.SaveChangesAsync(cancellationToken);

            DataContext.SetDeletedState(PrjExec);
            await SaveChangesAsync(context => { context.AddArgument(new CustomArgumentLogicFromTask()); }, cancellationToken);
            // Clearing the field lets later steps of the same run see that no PrjExec exists, so
            // PrjPrepTaskCheckAndAddPrjExecAsync takes its create branch.
            PrjExec = null;
        }

        /// <summary>
        /// Снятие прав и удаление документа с рук.
        /// </summary>
        /// <param name="cancellationToken">Токен отмены.</param>
        /// <returns><see cref="Task" />.</returns>
        private async Task PrjPrepTaskDeprivationAndDeletePrjFolderItemFinalAsync(bool isRemoveFolder = true,
            CancellationToken cancellationToken = default)
        {
            var processTaskCompetitors = Entries.Get<IProcessTaskCompetitor>().ToList();
            // For a competitive task whose previous status was InWork, folder items are held per
            // competitor, as PrjPrepTaskCreateAsync and PrjPrepTaskRecoveryAsync add them; each
            // competitor's item is removed when isRemoveFolder is set, and no PrjExec is deleted
            // in this branch.
            if (PrjPrepTask.IsCompetitive  == 1 &&
                Original.IsnTaskStatus == (long)TaskStatusCode.InWork)
            {
                if (isRemoveFolder)
                {
                    foreach (var processTaskCompetitor in processTaskCompetitors)
                    {
                        await ProcessTaskDeletePrjFolderItemAsync(null, null,processTaskCompetitor.IsnProcessTaskCompetitor,
                            cancellationToken);
                    }

                    // A single save after the loop commits all competitor removals.
                    await SaveChangesAsync(null, cancellationToken);
                }
            }
            else
            {
                // In every other case the task's own folder item and PrjExec are removed; nothing
                // happens when no PrjExec is linked.
                if (PrjExec == null)
                {
                    return;
                }

                // The folder item is removed before PrjPrepTaskDeleteRightsAsync because that call
                // sets PrjExec to null; with isRemoveFolder false only the rights are removed.
                if (isRemoveFolder)
                {
                    await ProcessTaskDeletePrjFolderItemAsync(PrjExec.IsnPrjExec, null, null,
                        cancellationToken);
                    await SaveChangesAsync(null, cancellationToken);
                }
                await PrjPrepTaskDeleteRightsAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Действия по проверке и добавлению ли - нов прав при изменении
        /// </summary>
        /// <param name="cancellationToken">Токен отмены.</param>
        /// <returns><see cref="Task" />.</returns>
        private async Task PrjPrepTaskModifiedAsync(CancellationToken cancellationToken = default)
        {
            // IsExecChange is set by CheckPrjPrepTaskModifiedAsync for an executor change without
            // a status change; the new and original IsnExec are compared again before anything is
            // rebuilt.
            if (IsExecChange)
            {
                if (PrjPrepTask.IsnExec != Original.IsnExec)
                {
                    // The old PrjExec's folder item is removed and saved, then the PrjExec itself
                    // is deleted, which sets the field to null.
                    if(PrjExec != null)
                    {
                        await ProcessTaskDeletePrjFolderItemAsync(PrjExec.IsnPrjExec, null, null,
                            cancellationToken);
                        await SaveChangesAsync(null, cancellationToken);
                        await PrjPrepTaskDeleteRightsAsync(cancellationToken);
                    }

                    // CurrentDep is the new executor's department here, and with PrjExec null this
                    // call creates, saves and links a fresh PrjExec.
                    await PrjPrepTaskCheckAndAddPrjExecAsync(CurrentDep, cancellationToken);

                    // The new PrjExec gets its folder item in the new executor department's
                    // cabinet, of kind Unfoldered.
                    if (PrjExec != null)
                    {
                        DataContext.EnsureTracked(PrjPrepTask);
                        PrjPrepTask.IsnPrjExec = PrjExec.IsnPrjExec;
                        await DataContext.SaveChangesAsync(cancellationToken);

                        await ProcessTaskCheckAndAddPrjFolderItemAsync(PrjExec.IsnPrjExec, null, null,
                            CurrentDep.IsnCabinet, CabinetFolderKind.Unfoldered, cancellationToken);
                        await SaveChangesAsync(null, cancellationToken);
                    }
                }
            }
            else if(IsRightsChange)
            {
                // A rights change without an executor change updates the existing PrjExec in
                // place, or creates one when none is linked.
                await PrjPrepTaskCheckAndAddPrjExecAsync(CurrentDep, cancellationToken);
            }

            // Competitor changes are mirrored in cabinet folder items: removed competitors lose
            // theirs, added ones get one in their department's cabinet, and a competitor whose
            // IsnExec changed has its item moved.
            if (IsCompetitorsChange)
            {
                // Entries holds the MutationEntry records built in ApplyPreLogicAsync, so these
                // states are the ones captured there.
                foreach (var entity in Entries.Where(p =>
                    p.State == EntityState.Deleted && p.Entity is IProcessTaskCompetitor)
                    .Select(p => p.Entity))
                {
                    await ProcessTaskDeletePrjFolderItemAsync(null, null,
                        ((IProcessTaskCompetitor)entity).IsnProcessTaskCompetitor,
                        cancellationToken);
                }

                await SaveChangesAsync(null, cancellationToken);

                foreach (IProcessTaskCompetitor ptc in Entries.Where(p =>
                        p.State == EntityState.Added && p.Entity is IProcessTaskCompetitor)
                    .Select(p => p.Entity))
                {
                    // Each added competitor's department comes from the caching service, and its
                    // IsnCabinet receives the folder item.
                    var dep=await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(ptc.IsnExec, cancellationToken);
                    await ProcessTaskCheckAndAddPrjFolderItemAsync(null, null,
                        ptc.IsnProcessTaskCompetitor, dep.Dep.IsnCabinet,
                        CabinetFolderKind.Unfoldered, cancellationToken);
                }

                // One save commits all added competitor items.
                await SaveChangesAsync(null, cancellationToken);

                // For a modified competitor the original and current IsnExec are compared; on a
                // difference the old item is removed and saved, then a new one is added in the new
                // department's cabinet and saved.
                var modifiedCompetitors = Entries.Where(p =>
                    p.State == EntityState.Modified && p.Entity is IProcessTaskCompetitor).ToList();
                foreach (var entity in modifiedCompetitors)
                {
                    if (((IProcessTaskCompetitor)entity.Current).IsnExec != ((IProcessTaskCompetitor)entity.Original).IsnExec)
                    {
                        await ProcessTaskDeletePrjFolderItemAsync(null, null,
                            ((IProcessTaskCompetitor)entity.Original).IsnProcessTaskCompetitor,
                            cancellationToken);
                        await SaveChangesAsync(null, cancellationToken);

                        var dep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(((IProcessTaskCompetitor)entity.Current).IsnExec, cancellationToken);;
                        await ProcessTaskCheckAndAddPrjFolderItemAsync(null, null,
                            ((IProcessTaskCompetitor)entity.Current).IsnProcessTaskCompetitor, dep.Dep.IsnCabinet,
                            CabinetFolderKind.Unfoldered, cancellationToken);
                        await SaveChangesAsync(null, cancellationToken);
                    }
                }
            }
        }

        /// <summary>
        /// Действия по проверке ЛЗ при добавлении.
        /// </summary>
        private async Task PrjPrepTaskCreateAsync(CancellationToken cancellationToken = default)
        {
            // Runs only when the task itself, the base entry that ApplyPreLogicAsync adds first,
            // is being added.
            if (Entries.FirstOrDefault(p => p.IsBase).State == EntityState.Added)
            {
                if (ParentTask != null)
                {
                    #region ограничение если автозавершающая

                    // Only one child per parent may auto-complete it: if another child of the same
                    // parent already has AutoCompleteParentTask set, that flag is turned off and
                    // saved. SingleOrDefaultAsync throws if two such children already exist.
                    if (PrjPrepTask.AutoCompleteParentTask.GetValueOrDefault())
                    {
                        var error = await
                            DataContext.PrjPrepTasks.SingleOrDefaultAsync(
                                p => p.IsnParentTask == ParentTask.IsnProcessTask &&
                                     p.AutoCompleteParentTask == true &&
                                     p.IsnProcessTask != PrjPrepTask.IsnProcessTask, cancellationToken);
                        if (error != null)
                        {
                            error.AutoCompleteParentTask = false;
                            await SaveChangesAsync(null, cancellationToken);
                        }
                    }

                    #endregion

                }

                // A non-competitive task gets a PrjExec for its executor department, the link on
                // the task, and a folder item in that department's cabinet.
                if (PrjPrepTask.IsCompetitive == 0)
                {

                    await PrjPrepTaskCheckAndAddPrjExecAsync(CurrentDep, cancellationToken);

                    if (PrjExec != null)
                    {
                        DataContext.EnsureTracked(PrjPrepTask);
                        PrjPrepTask.IsnPrjExec = PrjExec.IsnPrjExec;
                        await DataContext.SaveChangesAsync(cancellationToken);

                        await ProcessTaskCheckAndAddPrjFolderItemAsync(PrjExec.IsnPrjExec, null, null,
                            CurrentDep.IsnCabinet, CabinetFolderKind.Unfoldered, cancellationToken);
                        await SaveChangesAsync(null, cancellationToken);
                    }
                }
                else
                {
                    // A competitive task gets no PrjExec yet; each competitor gets a folder item
                    // in its own department's cabinet, committed by one save after the loop.
                    foreach (var ptc in PrjPrepTask.ProcessTaskCompetitors)
                    {
                        var dep=await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(ptc.IsnExec, cancellationToken);

                        await ProcessTaskCheckAndAddPrjFolderItemAsync(null, null,
                            ptc.IsnProcessTaskCompetitor, dep.Dep.IsnCabinet,
                            CabinetFolderKind.Unfoldered, cancellationToken);
                    }

                    await SaveChangesAsync(null, cancellationToken);
                }
            }

        }

        /// <summary>
        /// Действия по проверке PrjPrepTask при взятии в работу.
        /// </summary>
        private async Task PrjPrepTaskTakeAsync(CancellationToken cancellationToken = default)
        {

            MutationEntry mutationEntry = Entries.FirstOrDefault(p => p.IsBase);
            // On Take the taking department, CurrentDep, gets a PrjExec, created or updated by
            // PrjPrepTaskCheckAndAddPrjExecAsync.
            if (mutationEntry.State == EntityState.Modified &&
                mutationEntry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) &&
                PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.Take)
            {
                await PrjPrepTaskCheckAndAddPrjExecAsync(CurrentDep, cancellationToken);

                // For a competitive task the taker's competitor item is replaced by an item tied
                // to the new PrjExec, and then every other competitor's item is removed, so the
                // project stays only in the taker's cabinet.
                if (PrjPrepTask.IsCompetitive == 1)
                {
                    // First() relies on CheckPrjPrepTaskTake having confirmed that CurrentDep is
                    // one of the competitors.
                    var processTaskCompetitor = Entries.Get<IProcessTaskCompetitor>()
                        .Where(p => p.IsnExec == CurrentDep.IsnNode).First();

                    var competitorDep =await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(processTaskCompetitor.IsnExec, cancellationToken);
                    await ProcessTaskDeletePrjFolderItemAsync(null, null,
                        processTaskCompetitor.IsnProcessTaskCompetitor, cancellationToken);
                    await ProcessTaskCheckAndAddPrjFolderItemAsync(PrjExec.IsnPrjExec, null, null,
                        competitorDep.Dep.IsnCabinet, CabinetFolderKind.Unfoldered, cancellationToken);
                    await SaveChangesAsync(null, cancellationToken);

                    var rebuiltProcessTaskCompetitors = Entries.Get<IProcessTaskCompetitor>()
                        .Where(p => p.IsnExec != CurrentDep.IsnNode).ToList();
                    foreach (var c in rebuiltProcessTaskCompetitors)
                    {
                        await ProcessTaskDeletePrjFolderItemAsync(null, null,c.IsnProcessTaskCompetitor,
                            cancellationToken);
                    }
                    await SaveChangesAsync(null, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Отмена незавершённых дочерних PrjPrepTask.
        /// </summary>
        private async Task PrjPrepTaskCancelChildAsync(CancellationToken cancellationToken = default)
        {
            // Open children are those whose status joins a classifier row with IsFinal 0; a child
            // whose status is missing from the classifier is not selected.
            var prjPrepTasks =
                await DataContext.PrjPrepTasks.Where(p => p.IsnParentTask == PrjPrepTask.IsnProcessTask)
                    .Join(DataContext.ProcessTaskStatusCls.Where(p => p.IsFinal == 0),
                        p => p.IsnTaskStatus,
                        s => s.IsnLclassif, (p, s) => p).ToListAsync(cancellationToken);

            // Each child is set to Cancel and saved separately, one save per child.
            foreach (var prjPrepTask in prjPrepTasks)
            {
                prjPrepTask.IsnTaskStatus = (long)TaskStatusCode.Cancel;

                await SaveChangesAsync(null, cancellationToken);
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask при отмене.
        /// </summary>
        private async Task PrjPrepTaskReturnAsync(CancellationToken cancellationToken = default)
        {

            MutationEntry mutationEntry = Entries.FirstOrDefault(p => p.IsBase);
            if (mutationEntry.State == EntityState.Modified)
            {
                // Return of a competitive task: the status changes to InWork and the executor
                // changes; the work below runs only when the executor was cleared to null.
                if (PrjPrepTask.IsCompetitive == 1 && mutationEntry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) &&
                    PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.InWork &&
                    mutationEntry.AnyFieldsChanged(nameof(PrjPrepTask.IsnExec)))
                {
                    if(PrjPrepTask.IsnExec == null)
                    {
                        //отменяем все задачи, которые имела данная задача
                        await PrjPrepTaskCancelChildAsync(cancellationToken);

                        // The competitor that had taken the task is found by Original.IsnExec,
                        // because the current IsnExec is now null.
                        var processTaskCompetitor = Entries.Get<IProcessTaskCompetitor>()
                            .FirstOrDefault(p => p.IsnExec == Original.IsnExec);


                        // The department of that competitor is read through its Exec reference,
                        // not through the caching service.
                        IDepartment competitorDepOriginal =
                            await DataContextHelper.GetEntityFromReferenceAsync(processTaskCompetitor, p => p.Exec,
                                cancellationToken);

                        // The PrjExec folder item is replaced by the competitor's own item; the
                        // other competitors then get their items back, undoing what
                        // PrjPrepTaskTakeAsync removed, and finally the PrjExec is deleted.
                        await ProcessTaskDeletePrjFolderItemAsync(PrjExec.IsnPrjExec, null, null, cancellationToken);

                        await ProcessTaskCheckAndAddPrjFolderItemAsync(null, null,
                            processTaskCompetitor.IsnProcessTaskCompetitor, competitorDepOriginal.IsnCabinet,
                            CabinetFolderKind.Unfoldered, cancellationToken);

                        await SaveChangesAsync(null, cancellationToken);

                        var rebuiltProcessTaskCompetitors = Entries.Get<IProcessTaskCompetitor>()
                            .Where(p => p.IsnExec != Original.IsnExec).ToList();
                        foreach (var ptc in rebuiltProcessTaskCompetitors)
                        {
                            var dep=await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(ptc.IsnExec, cancellationToken);

                            await ProcessTaskCheckAndAddPrjFolderItemAsync(null, null,
                                ptc.IsnProcessTaskCompetitor, dep.Dep.IsnCabinet,
                                CabinetFolderKind.Unfoldered, cancellationToken);
                        }
                        await SaveChangesAsync(null, cancellationToken);
                        await PrjPrepTaskDeleteRightsAsync(cancellationToken);
                    }
                }
            }
        }
        
        /// <summary>
        /// Действия по проверке PrjPrepTask для передачи.
        /// </summary>
        private async Task PrjPrepTaskTransferAsync(CancellationToken cancellationToken = default)
        {
            MutationEntry mutationEntry = Entries.FirstOrDefault(p => p.IsBase);
            // Transfer: the executor changes between two non-null values.
            if (mutationEntry.State == EntityState.Modified &&
                mutationEntry.AnyFieldsChanged(nameof(PrjPrepTask.IsnExec)))
            {
                if (Original.IsnExec != null &&
                    PrjPrepTask.IsnExec != null)
                {
                    // Same early exit as in CheckPrjPrepTaskTransfer; for such a transfer without
                    // a status change, PrjPrepTaskModifiedAsync has already rebuilt the PrjExec
                    // when IsExecChange was set.
                    if (PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.InWork &&
                        (_isAllTaskRight || _isParentTaskRight))
                    {
                        return;
                    }

                    // CustomArgumentTransferChild in the context makes the transfer also cancel
                    // the task's open children.
                    if (Context.ContainsKey<CustomArgumentTransferChild>())
                    {
                        await PrjPrepTaskCancelChildAsync(cancellationToken);
                    }

                    // The previous executor's folder item is removed and saved before the PrjExec
                    // is deleted, because PrjPrepTaskDeleteRightsAsync sets PrjExec to null.
                    if (PrjExec != null)
                    {
                        await ProcessTaskDeletePrjFolderItemAsync(PrjExec.IsnPrjExec, null, null, cancellationToken);
                        await SaveChangesAsync(null, cancellationToken);
                        await PrjPrepTaskDeleteRightsAsync(cancellationToken);
                    }

                    // A new PrjExec is created for CurrentDep, the new executor's department, and
                    // the project is added to its cabinet as Unfoldered.
                    await PrjPrepTaskCheckAndAddPrjExecAsync(CurrentDep, cancellationToken);

                    await ProcessTaskCheckAndAddPrjFolderItemAsync(PrjExec.IsnPrjExec, null, null,
                        CurrentDep.IsnCabinet, CabinetFolderKind.Unfoldered, cancellationToken);
                    await SaveChangesAsync(null, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask при завершении родительской.
        /// </summary>
        private async Task PrjPrepTaskCompleteParentAsync(IPrjPrepTask prjPrepTask,CancellationToken cancellationToken = default)
        {
            // Walks up the ancestors: when a task with a parent has AutoCompleteParentTask set,
            // the parent is completed if its status is not final, and the parent's own flag
            // decides whether the walk goes on. Example: C flags B, B flags A, A has no flag;
            // completing C completes B, then A, and stops at A.
            if (prjPrepTask.IsnParentTask != null &&
                prjPrepTask.AutoCompleteParentTask.GetValueOrDefault())
            {
                var parentTask =
                    await DataContext.PrjPrepTasks.Where(p =>
                            p.IsnProcessTask == prjPrepTask.IsnParentTask)
                        .Join(DataContext.ProcessTaskStatusCls.Where(p => p.IsFinal == 0),
                            p => p.IsnTaskStatus,
                            s => s.IsnLclassif, (p, s) => p).SingleOrDefaultAsync(cancellationToken);
                // A parent whose status is final in the classifier is not loaded, so the walk
                // stops at an already completed or cancelled parent.
                if (parentTask != null)
                {
                    parentTask.IsnTaskStatus = (long)TaskStatusCode.Complete;

                    // The save adds CustomArgumentTaskSystemOperation; in this class that argument
                    // selects the system completion path (CheckPrjPrepTaskCompleteAlgorithmAsync,
                    // PrjPrepTaskCompleteAlgorithmAsync) rather than the user path.
                    await SaveChangesAsync(
                        context => context.AddArgument(new CustomArgumentTaskSystemOperation()),
                        cancellationToken);
                    await PrjPrepTaskCompleteParentAsync(parentTask, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask для решение принято.
        /// </summary>
        private async Task PrjPrepTaskCompleteLogicAsync(CancellationToken cancellationToken = default)
        {
            // Folder items are removed only when the context carries
            // CustomArgumentRemoveFromCabinet; the rights are removed either way by the call
            // below.
            var isRemoveFolder = false;
            if (Context.ContainsKey<CustomArgumentRemoveFromCabinet>())
            {
                isRemoveFolder = true;
            }

            await PrjPrepTaskDeprivationAndDeletePrjFolderItemFinalAsync(isRemoveFolder, cancellationToken);

            // Every open child is then completed and saved with CustomArgumentTaskSystemOperation,
            // one save per child.
            var prjPrepTasks =
                await DataContext.PrjPrepTasks.Where(p => p.IsnParentTask == PrjPrepTask.IsnProcessTask)
                    .Join(DataContext.ProcessTaskStatusCls.Where(p => p.IsFinal == 0),
                        p => p.IsnTaskStatus,
                        s => s.IsnLclassif, (p, s) => p).ToListAsync(cancellationToken);

            foreach (var prjPrepTask in prjPrepTasks)
            {
                prjPrepTask.IsnTaskStatus = (long)TaskStatusCode.Complete;

                await SaveChangesAsync(
                    context => context.AddArgument(new CustomArgumentTaskSystemOperation()),
                    cancellationToken);
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask для завершения.
        /// </summary>
        private async Task PrjPrepTaskCompleteAsync(CancellationToken cancellationToken = default)
        {

            MutationEntry mutationEntry = Entries.FirstOrDefault(p => p.IsBase);
            // User completion runs the shared completion logic and then starts the walk up the
            // auto-completing parents, which the system path in PrjPrepTaskCompleteAlgorithmAsync
            // does not start.
            if (mutationEntry.State == EntityState.Modified &&
                mutationEntry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) &&
                PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.Complete &&
                !Context.ContainsKey<CustomArgumentTaskSystemOperation>())
            {
                await PrjPrepTaskCompleteLogicAsync(cancellationToken);
                await PrjPrepTaskCompleteParentAsync(PrjPrepTask, cancellationToken);
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask для решение принято с алгоритмом.
        /// </summary>
        private async Task PrjPrepTaskCompleteAlgorithmAsync(CancellationToken cancellationToken = default)
        {

            MutationEntry mutationEntry = Entries.FirstOrDefault(p => p.IsBase);
            // System completion runs only the shared completion logic: rights and folder items,
            // then open children.
            if (mutationEntry.State == EntityState.Modified &&
                mutationEntry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) &&
                PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.Complete &&
                Context.ContainsKey<CustomArgumentTaskSystemOperation>())
            {
                await PrjPrepTaskCompleteLogicAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask для одикатного завершения.
        /// </summary>
        private async Task PrjPrepTaskAutoCompleteAsync(CancellationToken cancellationToken = default)
        {
            MutationEntry mutationEntry = Entries.FirstOrDefault(p => p.IsBase);
            // AutoCompletion removes folder items and rights (isRemoveFolder is true) and then
            // moves each open child to AutoCompletion with a plain save.
            if (mutationEntry.State == EntityState.Modified &&
                mutationEntry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) &&
                PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.AutoCompletion)
            {
                await PrjPrepTaskDeprivationAndDeletePrjFolderItemFinalAsync(true, cancellationToken);

                var prjPrepTasks =
                    await DataContext.PrjPrepTasks.Where(p => p.IsnParentTask == PrjPrepTask.IsnProcessTask)
                        .Join(DataContext.ProcessTaskStatusCls.Where(p => p.IsFinal == 0),
                            p => p.IsnTaskStatus,
                            s => s.IsnLclassif, (p, s) => p).ToListAsync(cancellationToken);

                foreach (var prjPrepTask in prjPrepTasks)
                {
                    prjPrepTask.IsnTaskStatus = (long)TaskStatusCode.AutoCompletion;

                    await SaveChangesAsync(null, cancellationToken);
                }
            }
        }


        /// <summary>
        /// Действия по проверке PrjPrepTask для отмены.
        /// </summary>
        private async Task PrjPrepTaskCancelAsync(CancellationToken cancellationToken = default)
        {

            MutationEntry mutationEntry = Entries.FirstOrDefault(p => p.IsBase);
            // Cancel removes folder items and rights, then cancels the open children through
            // PrjPrepTaskCancelChildAsync.
            if (mutationEntry.State == EntityState.Modified &&
                mutationEntry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) &&
                PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.Cancel)
            {
                await PrjPrepTaskDeprivationAndDeletePrjFolderItemFinalAsync(true, cancellationToken);
                
                //отменяем все задачи, которые имела данная задача
                await PrjPrepTaskCancelChildAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask для возобновления.
        /// </summary>
        private async Task PrjPrepTaskRecoveryAsync(CancellationToken cancellationToken = default)
        {
            MutationEntry mutationEntry = Entries.FirstOrDefault(p => p.IsBase);
            // Recovery from Cancel restores what the cancel removed: a non-competitive task gets a
            // new PrjExec and folder item for CurrentDep, and a competitive one gets a folder item
            // per competitor, as on creation.
            if (mutationEntry.State == EntityState.Modified &&
                mutationEntry.AnyFieldsChanged(nameof(PrjPrepTask.IsnTaskStatus)) &&
                PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.InWork &&
                mutationEntry.AnyFieldsChanged(nameof(PrjPrepTask.IsnExec)) == false)
            {
                if (PrjPrepTask.IsCompetitive == 0)
                {
                    await PrjPrepTaskCheckAndAddPrjExecAsync(CurrentDep, cancellationToken);
                    await ProcessTaskCheckAndAddPrjFolderItemAsync(PrjExec.IsnPrjExec, null, null,
                        CurrentDep.IsnCabinet, CabinetFolderKind.Unfoldered, cancellationToken);
                    await SaveChangesAsync(null, cancellationToken);
                }
                else
                {
                    var processTaskCompetitors = Entries.Get<IProcessTaskCompetitor>().ToList();
                    foreach (var ptc in processTaskCompetitors)
                    {
                        var dep=await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(ptc.IsnExec, cancellationToken);

                        await ProcessTaskCheckAndAddPrjFolderItemAsync(null, null,
                            ptc.IsnProcessTaskCompetitor, dep.Dep.IsnCabinet,
                            CabinetFolderKind.Unfoldered, cancellationToken);
                    }
                    await SaveChangesAsync(null, cancellationToken);

                }
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask при удаления дочерней.
        /// </summary>
        private async Task PrjPrepTaskRemoveChildAsync(CancellationToken cancellationToken = default)
        {

            // User deletion removes this task's folder items and rights, then deletes the children
            // whose status is exactly InWork; children in other statuses are left in place.
            if (Entries.FirstOrDefault(p => p.IsBase).State == EntityState.Deleted &&
                !Context.ContainsKey<CustomArgumentTaskSystemOperation>())
            {
                await PrjPrepTaskDeprivationAndDeletePrjFolderItemFinalAsync(true, cancellationToken);

                var prjPrepTasks =
                    await DataContext.PrjPrepTasks.Where(p => p.IsnParentTask == PrjPrepTask.IsnProcessTask &&
                                                              p.IsnTaskStatus == (long)TaskStatusCode.InWork)
                        .ToListAsync(cancellationToken);
                // The Count() test skips the save when there are no children to delete.
                if (prjPrepTasks.Count() > 0)
                {
                    foreach (var prjPrepTask in prjPrepTasks)
                    {
                        DataContext.SetDeletedState(prjPrepTask);
                    }

                    await SaveChangesAsync(null, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Действия по проверке PrjPrepTask при удалении.
        /// </summary>
        private async Task PrjPrepTaskRemoveAsync(CancellationToken cancellationToken = default)
        {

            // System deletion deletes every child regardless of status, and the save carries
            // CustomArgumentTaskSystemOperation, the argument that in this class selects this path
            // over the user deletion checks.
            if (Entries.FirstOrDefault(p => p.IsBase).State == EntityState.Deleted &&
                Context.ContainsKey<CustomArgumentTaskSystemOperation>())
            {
                await PrjPrepTaskDeprivationAndDeletePrjFolderItemFinalAsync(true, cancellationToken);

                var prjPrepTasks =
                    await DataContext.PrjPrepTasks.Where(p => p.IsnParentTask == PrjPrepTask.IsnProcessTask)
                        .ToListAsync(cancellationToken);
                if (prjPrepTasks.Count() > 0)
                {
                    foreach (var prjPrepTask in prjPrepTasks)
                    {
                        DataContext.SetDeletedState(prjPrepTask);
                    }

                    await SaveChangesAsync(
                        context => context.AddArgument(new CustomArgumentTaskSystemOperation()), cancellationToken);
                }
            }
        }

        /// <inheritdoc/>
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // The base pre-logic runs before any of this class's state is filled in.
            await base.ApplyPreLogicAsync(entityEntry,cancellationToken);

            PrjPrepTask = (IPrjPrepTask)entityEntry.Entity;
            // Original holds the values before this save; the transition checks compare previous
            // status and executor against it.
            Original = DataContextHelper.GetOriginalEntity(PrjPrepTask);
            // The task's own MutationEntry is marked as base by the third argument; the steps in
            // ApplyLogicReverseAsync find it with FirstOrDefault(p => p.IsBase).
            Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues,
                entityEntry.CurrentValues));
                // Competitor entries combine the stored rows, read without tracking, with the
                // entity's in-memory collection; Union drops duplicates by the element type's
                // equality comparison.
                foreach (var entity in (await DataContext.ProcessTaskCompetitors
                        .Where(p => p.IsnProcessTask == PrjPrepTask.IsnProcessTask)
                        .AsNoTracking()
                        .ToListAsync(cancellationToken))
                    .Union(PrjPrepTask.ProcessTaskCompetitors.ToList()))
            {
                // Rows read with AsNoTracking are new instances that the context does not track,
                // so Entry reports them as Detached.
                var entr = DataContext.Entry(entity);
                Entries.Add(new MutationEntry(entr.Entity, entr.State, false, entr.OriginalValues,
                    entr.CurrentValues));
            }

            // PrjRc is loaded by primary key from the task's IsnObj, and its security service
            // backs the rights checks in CheckRightsAsync.
            PrjRc =
                await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(PrjPrepTask.IsnObj, cancellationToken);
            PrjRcSecurityService = DataContextHelper.PrjRcSecurity(PrjRc);


            // For a child task the parent is loaded through its reference, and ParentDep is the
            // parent executor's department; the ?. leaves ParentDep null when no department is
            // returned, which makes _isParentTaskRight false.
            if (PrjPrepTask.IsnParentTask != null)
            {
                ParentTask = await DataContextHelper.GetEntityFromReferenceAsync(PrjPrepTask,
                    p => p.ParentTask,
                    cancellationToken);

                var db = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(ParentTask.IsnExec, cancellationToken);

                ParentDep = db?.Dep;

            }

            // Both the parent and the task must be of kind PrjTask; a mismatch is reported with
            // InvalidOperationException, not with a localized business error.
            if (ParentTask != null && ParentTask.KindObj != (long)ProcessKind.PrjTask)
            {
                throw new InvalidOperationException(string.Format(
                    Model.Localization.SystemErrors.InvalidKindObj,
                    ParentTask.KindObj, (long)ProcessKind.PrjTask));
            }

            if (PrjPrepTask.KindObj != (long)ProcessKind.PrjTask)
            {
                throw new InvalidOperationException(string.Format(
                    Model.Localization.SystemErrors.InvalidKindObj,
                    PrjPrepTask.KindObj, (long)ProcessKind.PrjTask));
            }

            // ReplaceRoleExecAsync runs after SetInstanceComponentParamExec and before IsnExec is
            // read below, so any change it makes to the executor is what the later logic sees.
            var bpmFunctionsOverride = ServiceProvider.GetRequiredService<IBpmFunctionsOverride>();

            //устанавливаем компонент для исполнения
            SetInstanceComponentParamExec(PrjPrepTask);

            await bpmFunctionsOverride
                .ReplaceRoleExecAsync(entityEntry, cancellationToken);

            // IsnExec falls back to the original executor when the new value is null, as on a
            // return, so CurrentDep is then the previous executor's department.
            IsnExec = PrjPrepTask.IsnExec;
            if (IsnExec == null)
            {
                IsnExec = Original.IsnExec;
            }

            if (IsnExec != null)
            {
                var db = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(IsnExec, cancellationToken);

                CurrentDep = db.Dep;
            }

            if (PrjPrepTask.IsnPrjExec != null)
            {
                var prjExec = await DataContextHelper.GetEntityFromReferenceAsync(PrjPrepTask,
                    p => p.PrjExec,
                    cancellationToken);
                PrjExec = prjExec;

                // A linked PrjExec must belong to the executor's department. A mismatch is
                // tolerated only when the executor just changed and PrjExec still belongs to the
                // previous one: with Original.IsnExec A, IsnExec B and DuePerson equal to A's Due,
                // the condition is false and the executor-change steps later replace the PrjExec.
                if (PrjExec.DuePerson != CurrentDep.Due &&
                    (Original.IsnExec == null || Original.IsnExec == IsnExec ||
                     PrjExec.DuePerson !=
                     (await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(Original.IsnExec, cancellationToken)).Dep.Due)
                    )
                {
                    throw new InvalidOperationException(string.Format(
                        Model.Localization.SystemErrors.EXEC_NOT_EQUAL,
                        Model.Properties.Resources.PrjPrepTask_name,
                        Model.Properties.Resources.PrjExec_name));
                }
            }

            // Throws when a modified task that should already have draft access has no PrjExec: a
            // non-competitive task in status 1, or any task in Take. Two cases are exempt: a
            // competitive task moving from status 1 to Take, because its PrjExec is only created
            // later, in PrjPrepTaskTakeAsync, and a cancelled task restored to status 1, whose
            // PrjExec PrjPrepTaskRecoveryAsync creates anew.
            if (entityEntry.State == EntityState.Modified &&
                (PrjPrepTask.IsCompetitive == 0 && PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.InWork ||
                 PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.Take) && !(PrjPrepTask.IsCompetitive == 1 &&
                     Original.IsnTaskStatus == (long)TaskStatusCode.InWork && PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.Take) &&
                !(Original.IsnTaskStatus == (long)TaskStatusCode.Cancel && PrjPrepTask.IsnTaskStatus == (long)TaskStatusCode.InWork) &&
                PrjExec == null)
            {
                throw new InvalidOperationException(string.Format(
                    Model.Localization.SystemErrors.EXEC_NOT_FOUND,
                    Model.Properties.Resources.PrjPrepTask_name));
            }
        }

        /// <inheritdoc/>
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Read access to the PrjRc is required before anything else; its absence gives
            // OTHER_76.
            if (!await PrjRcSecurityService.CanReadAsync(cancellationToken))
            {
                throw BusinessErrorLoc<BusinessLogicException>("OTHER_76");
            }

            // The flags assigned here replace the initial true values of the fields, so the checks
            // in ApplyPostLogicAsync see real rights only after this method has run.
            _isCreateRight = User.HasTechRight(TechRightDelo.BpmProcManage);

            // _isUserTaskRight is the ExecProject right for the Due of the executor department; it
            // is false when no executor department was resolved.
            if (CurrentDep != null)
            {
                _isUserTaskRight = await UserRightsHelperService.HasDeloRightForAsync(
                    AbsoluteRightDelo.ExecProject, CurrentDep.Due, cancellationToken);
            }
            else
            {
                _isUserTaskRight = false;
            }

            // _isParentTaskRight is the ExecProject right for the parent executor's department; it
            // is false for top-level tasks and when that department is missing.
            if (ParentDep != null)
            {
                _isParentTaskRight = await UserRightsHelperService.HasDeloRightForAsync(
                    AbsoluteRightDelo.ExecProject, ParentDep.Due, cancellationToken);
            }
            else
            {
                _isParentTaskRight = false;
            }

            // _isAllTaskRight is the manage-exec right on the PrjRc, as reported by its security
            // service.
            _isAllTaskRight = await PrjRcSecurityService.CanManageExecAsync(cancellationToken);
        }

        /// <inheritdoc/>
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // A competitor with changed IsnExec or IsnProcessTask, or in state Added or Deleted,
            // sets IsCompetitorsChange; this code only ever sets it to true, and the checks and
            // side-effect steps read it later.
            foreach (var entity in PrjPrepTask.ProcessTaskCompetitors)
            {
                var entr = DataContext.Entry(entity);
                if (entr.AnyFieldsChanged(nameof(IProcessTaskCompetitor.IsnExec),
                        nameof(IProcessTaskCompetitor.IsnProcessTask)) ||
                    entr.State == EntityState.Added || entr.State == EntityState.Deleted)
                {
                    IsCompetitorsChange = true;
                }
            }

            // A competitor change stamps the task with the current user and the database UTC time.
            if (IsCompetitorsChange)
            {
                PrjPrepTask.UpdWho = UserId;
                PrjPrepTask.UpdDate = await DbDateTime.UtcNowAsync(cancellationToken);
            }

            // New top-level tasks get only the creation checks; every other entry, including new
            // child tasks, runs the whole chain, where each check selects its own case from the
            // entry state and the changed fields.
            if (entityEntry.State == EntityState.Added && ParentTask == null)
            {
                await CheckPrjPrepTaskCreateAsync(cancellationToken);
            }
            else
            {
                // This check runs first because it sets IsExecChange and IsRightsChange, which
                // PrjPrepTaskModifiedAsync reads in ApplyLogicReverseAsync.
                await CheckPrjPrepTaskModifiedAsync(entityEntry,cancellationToken);
                await CheckPrjPrepTaskSubordinateCreateAsync(entityEntry,cancellationToken);
                CheckPrjPrepTaskTake(entityEntry);
                CheckPrjPrepTaskReturn(entityEntry);
                CheckPrjPrepTaskTransfer(entityEntry);
                CheckPrjPrepTaskComplete(entityEntry);
                await CheckPrjPrepTaskCompleteAlgorithmAsync(entityEntry,cancellationToken);
                await CheckPrjPrepTaskAutoCompleteAsync(entityEntry, cancellationToken);
                await CheckPrjPrepTaskCancelAsync(entityEntry, cancellationToken);
                await CheckPrjPrepTaskRecoveryAsync(entityEntry, cancellationToken);
                CheckPrjPrepTaskRemoveChild(entityEntry);
            }
        }

        /// <inheritdoc />
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // Edit handling runs first and consumes the flags set during post-logic. Each
            // following step tests the base entry's state and status itself, so only the steps
            // matching this save's transition act and the rest return; RegisterProcessEventAsync
            // runs last, after all nested saves.
            await PrjPrepTaskModifiedAsync(cancellationToken);
            await PrjPrepTaskCreateAsync(cancellationToken);
            await PrjPrepTaskTakeAsync(cancellationToken);
            await PrjPrepTaskReturnAsync(cancellationToken);
            await PrjPrepTaskTransferAsync(cancellationToken);
            await PrjPrepTaskCompleteAsync(cancellationToken);
            await PrjPrepTaskCompleteAlgorithmAsync(cancellationToken);
            await PrjPrepTaskAutoCompleteAsync(cancellationToken);
            await PrjPrepTaskCancelAsync(cancellationToken);
            await PrjPrepTaskRecoveryAsync(cancellationToken);
            await PrjPrepTaskRemoveChildAsync(cancellationToken);
            await PrjPrepTaskRemoveAsync(cancellationToken);
            await RegisterProcessEventAsync(PrjPrepTask, cancellationToken);
        }

        #endregion
    }
}
