/*
 * Validates and applies changes to endorsement tasks on a project record, both sequential and
 * competitive (IsCompetitive 0 or 1), and keeps their approval record (PrjVisaSign), cabinet
 * folder items and subtasks consistent with them. ApplyPreLogicAsync loads the shared state: the
 * task and its original snapshot, the competitor entries, the project record, the parent task and
 * its department, the executor department and the approval record. CheckRightsAsync turns user
 * rights into four flags. ApplyPostLogicAsync detects competitor changes and runs the Check
 * methods, which throw localized business errors. ApplyLogicReverseAsync then runs every handler
 * in a fixed sequence; each handler acts only on the transition it recognizes.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Overrides;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// <inheritdoc cref="IPrjEndorseTask"/>
    /// </summary>
    public class PrjEndorseTaskMutationLogic : PrjVisaSignTaskMutationLogic
    {
        /// <summary>
        /// The task being mutated, taken from the entity entry in ApplyPreLogicAsync. The checks
        /// and handlers read the requested status, executor and competitors from it.
        /// </summary>
        protected IPrjEndorseTask PrjEndorseTask;
        /// <summary>
        /// Snapshot of the task before this mutation, from GetOriginalEntity. Transition checks
        /// compare the previous status and executor against it. The delete handlers read all their
        /// keys from it.
        /// </summary>
        protected IPrjEndorseTask Original;

        //  ПОРЯДОК УСТАНОВКИ ФЛАГОВ
        //  -----------------------

        protected bool IsCompetitorsChange = false;         //10.
        /// <summary>
        /// Set only in CheckPrjEndorseTaskModifiedAsync, when an editable-field change includes
        /// IsnExec. IsCompetitorsChange, just above, is set only in ApplyPostLogicAsync. Neither
        /// flag is ever reset to false. PrjEndorseTaskModifiedAsync reads both, so the handlers see
        /// them only if the post-logic checks ran earlier on this same instance.
        /// </summary>
        protected bool IsExecChange = false;                //11.



        //  Флаги
        //  -----

        private bool _isCreateRight = true;                  //очень нужен		1.   
        /// <summary>
        /// True when the user holds the project-visa or project-sign right for the parent task's
        /// executor department; the right needed depends on the parent task's type.
        /// CheckRightsAsync sets it to false whenever ParentDep is null, so a root task never has
        /// it. All four flags start as true until CheckRightsAsync assigns them.
        /// </summary>
        private bool _isParentTaskRight = true;              //очень нужен		2.   
        /// <summary>
        /// True when the user holds the project-visa right for the executor department
        /// (CurrentDep). It is false when no executor department was resolved. Take, return,
        /// transfer and complete all require it.
        /// </summary>
        private bool _isUserTaskRight = true;                //очень нужен		3.
        /// <summary>
        /// Result of CanManageEndorseAsync on the project record's security service. Together with
        /// the parent-task right, it allows managers to edit, cancel or reassign tasks they do not
        /// execute.
        /// </summary>
        private bool _isAllTaskRight = true;                 //очень нужен		4.   




        //  Конструктор
        //  -----------

        public PrjEndorseTaskMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }



        //  Проверка логики
        //  ---------------

        private async Task CheckPrjEndorseTaskDepCheckAsync(CancellationToken cancellationToken = default)
        {
            // A sequential task needs an executor department. CurrentDep is resolved in
            // ApplyPreLogicAsync from the new IsnExec, or from the original one if the new value
            // is null.
            if (CurrentDep == null && PrjEndorseTask.IsCompetitive == 0)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }
            // Whenever IsCompetitive is 0 at this point, the previous check has already thrown for
            // a null CurrentDep, so IsNode is only read when the department exists. The executor
            // department must have a nonzero IsNode.
            if (PrjEndorseTask.IsCompetitive == 0 && CurrentDep.IsNode == 0)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_53", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }
            // For competitive tasks, the competitors' IsnExec values from the in-memory collection
            // become a Contains list in a single database query. The task is rejected if any
            // matching department, matched on IsnNode, has IsnContact set or IsnCabinet equal to
            // 0. For example, competitors 10 and 20, where department 20 has IsnCabinet 0, throws
            // TASK_52.
            if (PrjEndorseTask.IsCompetitive == 1 && await DataContext.Departments.Where(d => (d.IsnContact != null || d.IsnCabinet == 0) && PrjEndorseTask.ProcessTaskCompetitors.Select(p => p.IsnExec).Contains(d.IsnNode)).AnyAsync(cancellationToken))
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_52", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }
            // Caps the competitor collection at 1000 entries. A task with 1000 competitors passes
            // and one with 1001 throws TASK_1000. The check runs after the database query above.
            if (PrjEndorseTask.ProcessTaskCompetitors.Count() > 1000)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_1000");
            }
        }

        /// <summary>
        /// Used only for a new task with no parent; other new tasks go through the subordinate
        /// check instead. The create right is checked first. Then comes a shape rule, and finally
        /// the shared department checks.
        /// </summary>
        private async Task CheckPrjEndorseTaskCreateAsync(CancellationToken cancellationToken = default)
        {
            //ПРАВО

            if (!_isCreateRight)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }

            //БИЗНЕС-ЛОГИКА

            if (CurrentDep == null && PrjEndorseTask.IsCompetitive == 0 ||
                PrjEndorseTask.IsCompetitive == 1 && PrjEndorseTask.ProcessTaskCompetitors.Count() == 0)
            {
                // Because && binds tighter than ||, this branch fires in two cases: a sequential
                // task with no executor department, or a competitive task with an empty competitor
                // collection. For example, IsCompetitive 1 with zero competitors throws TASK_50
                // before any database query runs.
                throw BusinessErrorLoc<BusinessLogicException>("TASK_50", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
            }

            // On this path the null-department branch of the shared check can no longer fire,
            // since TASK_50 above already covered that case. The shared check still applies the
            // IsNode, competitor-department and 1000-entry rules.
            await CheckPrjEndorseTaskDepCheckAsync(cancellationToken);
        }

        /// <summary>
        /// Guards edits to an existing task, and also to a new child task, when ApplyPostLogicAsync
        /// has flagged competitor changes. Status transitions are excluded by the inner condition
        /// and left to the dedicated Check methods. Along the way it records IsExecChange for the
        /// later handler.
        /// </summary>
        private async Task CheckPrjEndorseTaskModifiedAsync(EntityEntry entry, CancellationToken cancellationToken = default)
        {
            //ПРАВО И БИЗНЕС-ЛОГИКА

            if (entry.State == EntityState.Modified || IsCompetitorsChange)
            {
                // The executor changed while the requested status is Take, and the user holds the
                // right on the new executor's department. This is the executor taking or passing
                // on the task themselves. It returns before the department and manager checks,
                // which the Take and Transfer checks replace.
                if (entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnExec)) && PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.Take && _isUserTaskRight)
                {
                    return;
                }

                await CheckPrjEndorseTaskDepCheckAsync(cancellationToken);

                // Applies only when one of the listed fields or the competitor set changed and the
                // status did not. A request that changes the status together with these fields is
                // left entirely to the transition checks.
                if ((entry.AnyFieldsChanged(
                        nameof(PrjEndorseTask.IsnExec),         //+
                        nameof(PrjEndorseTask.PlanDate),        //+
                        nameof(PrjEndorseTask.AutoCompleteParentTask),
                        nameof(PrjEndorseTask.Note),
                        nameof(PrjEndorseTask.ApplyEds))
                    || IsCompetitorsChange) &&                  //+
                    !entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
                {
                    // Recording the executor change here makes PrjEndorseTaskModifiedAsync later
                    // move the approval record to the new executor.
                    if (entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnExec)))
                    {
                        IsExecChange = true;
                    }

                    // Field edits need the all-task or the parent-task right. The one exception is
                    // a competitive task still in InWork, which passes without either right.
                    if (!_isAllTaskRight && !_isParentTaskRight
                        && !(PrjEndorseTask.IsCompetitive == 1 && PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.InWork))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                    }

                    // The status is unchanged here, so this tests the existing status against the
                    // classifier cache. A task whose status row has IsFinal 1 can no longer be
                    // edited.
                    if ((await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken)).Where(p => p.IsnLclassif == PrjEndorseTask.IsnTaskStatus && p.IsFinal == 1).Any())
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_49");
                    }

                    // An executor can be changed through this path only on a child task that is
                    // still InWork. Root tasks and tasks in any other status throw TASK_49.
                    if (entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnExec)) &&
                        (PrjEndorseTask.IsnTaskStatus != (long)TaskStatusCode.InWork || ParentTask == null))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_49");
                    }

                    // Competitor lists follow the same rule as executor changes: the task must be
                    // InWork and have a parent task.
                    if (IsCompetitorsChange && (PrjEndorseTask.IsnTaskStatus != (long)TaskStatusCode.InWork || ParentTask == null))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_49");
                    }

                    // A changed plan date must not be earlier than the parent's plan date. For
                    // example, a parent due on the 10th with a child moved to the 9th throws
                    // TASK_49, while moving it to the 10th or later passes.
                    if (entry.AnyFieldsChanged(nameof(PrjEndorseTask.PlanDate)) && ParentTask != null
                        && ParentTask.PlanDate > PrjEndorseTask.PlanDate)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_49");
                    }
                }
            }
        }

        /// <summary>
        /// Guards creation of a child task. The user needs the parent or all-task right. The
        /// department rules must hold, the parent must not be in a final status, and no sibling may
        /// already have the same executor.
        /// </summary>
        private async Task CheckPrjEndorseTaskSubordinateCreateAsync(EntityEntry entry, CancellationToken cancellationToken = default)
        {
            //ПРАВО И БИЗНЕС-ЛОГИКА

            if (entry.State == EntityState.Added && ParentTask != null)
            {
                if (!_isParentTaskRight && !_isAllTaskRight)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                }

                await CheckPrjEndorseTaskDepCheckAsync(cancellationToken);

                // Here the parent's status, not this task's, is looked up in the classifier cache.
                // Children cannot be added under a parent whose status is final.
                if ((await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken)).Where(p => p.IsnLclassif == ParentTask.IsnTaskStatus && p.IsFinal == 1).Any())
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_33", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }

                // Looks for another task under the same parent with the same executor, excluding
                // this task by its own key. A competitive child with no executor yet (IsnExec
                // null) skips this query.
                if (PrjEndorseTask.IsnExec != null && await DataContext.PrjEndorseTasks.Where(p => p.IsnParentTask == ParentTask.IsnProcessTask
                                                        && p.IsnExec == PrjEndorseTask.IsnExec
                                                        && p.IsnProcessTask != PrjEndorseTask.IsnProcessTask).AnyAsync(cancellationToken))
                {
                    // The message names the executor department through CurrentDep.ClassifName,
                    // which requires the department to have been resolved.
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_51", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"), CurrentDep.ClassifName);
                }
            }
        }

        /// <summary>
        /// Guards the change of status to Take. The user must hold the executor-department right.
        /// For competitive tasks that department's IsnNode must match one of the competitors. The
        /// previous status must be InWork.
        /// </summary>
        private void CheckPrjEndorseTaskTake(EntityEntry entry)
        {
            //ПРАВО И БИЗНЕС-ЛОГИКА

            if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
            {
                if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.Take)
                {
                    if (!_isUserTaskRight)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_32", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                    // The competitor list comes from the mutation entries collected in
                    // ApplyPreLogicAsync, which combine stored rows with the task's in-memory
                    // collection.
                    var competitors = Entries.Get<IProcessTaskCompetitor>().ToList();
                    // Sequential tasks skip the membership test. For a competitive task, a taker
                    // whose IsnNode is not among the competitors' IsnExec values throws TASK_32.
                    if (PrjEndorseTask.IsCompetitive == 1 && !competitors.Any(p => p.IsnExec == CurrentDep.IsnNode))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_32", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                    // Taking is allowed only from InWork. A second Take on an already taken task
                    // fails here.
                    if (Original.IsnTaskStatus != (long)TaskStatusCode.InWork)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_31", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                }
            }
        }

        /// <summary>
        /// Guards a return: status set to InWork with IsnExec cleared at the same time. An InWork
        /// change that leaves IsnExec unchanged is recovery instead, which has its own check.
        /// </summary>
        private void CheckPrjEndorseTaskReturn(EntityEntry entry)
        {
            //ПРАВО И БИЗНЕС-ЛОГИКА

            if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
            {
                if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.InWork && entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnExec)))
                {
                    // The right is evaluated against CurrentDep. CurrentDep falls back to the
                    // original executor when IsnExec becomes null, so it is the returning executor
                    // who needs the right.
                    if (PrjEndorseTask.IsnExec == null)
                    {
                        if (!_isUserTaskRight)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_32", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                        }
                        // Only a task currently in Take can be returned.
                        if (Original.IsnTaskStatus != (long)TaskStatusCode.Take)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_34", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                        }
                        // Only competitive tasks can be returned, because a sequential task has no
                        // pool of competitors to go back to.
                        if (PrjEndorseTask.IsCompetitive == 0)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_35", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                        }
                        // Once the approval record has a RepDate, the task can no longer be
                        // returned. A missing approval record passes through the null-conditional.
                        if (PrjVisaSign?.RepDate != null)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_36", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Guards a transfer, meaning the executor changes from one non-null value to another.
        /// Assigning a first executor or clearing the executor is not a transfer and skips these
        /// rules.
        /// </summary>
        private void CheckPrjEndorseTaskTransfer(EntityEntry entry)
        {
            //ПРАВО И БИЗНЕС-ЛОГИКА

            if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnExec)))
            {
                if (Original.IsnExec != null && PrjEndorseTask.IsnExec != null)
                {
                    // This is the same early exit that PrjEndorseTaskTransferAsync uses. A manager
                    // reassigning an InWork task is neither checked here nor processed there.
                    // Field-edit checks cover that case instead.
                    if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.InWork && (_isAllTaskRight || _isParentTaskRight)) return;

                    // Otherwise the executor passes the task on. That needs the
                    // executor-department right, a task in Take, a competitive task, and an
                    // approval record without a RepDate.
                    if (!_isUserTaskRight)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_32", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                    if (PrjEndorseTask.IsnTaskStatus != (long)TaskStatusCode.Take)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_37", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                    if (PrjEndorseTask.IsCompetitive == 0)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_35", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                    if (PrjVisaSign?.RepDate != null)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_39", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                }
            }
        }

        /// <summary>
        /// Guards completion, the change of status to Complete. The previous status must not be
        /// final. The approval record must carry a RepDate and a visa type, and must belong to the
        /// executor department.
        /// </summary>
        private async Task CheckPrjEndorseTaskCompleteAsync(EntityEntry entry, CancellationToken cancellationToken = default)
        {
            //ПРАВО И БИЗНЕС-ЛОГИКА

            if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
            {
                if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.Complete)
                {
                    if (!_isUserTaskRight)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_32", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                    if ((await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken)).Where(p => p.IsnLclassif == Original.IsnTaskStatus && p.IsFinal == 1).Any())
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_40", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                    // With no approval record, the null-conditional yields null here, so a missing
                    // record is reported as TASK_41 before the visa-type check runs.
                    if (PrjVisaSign?.RepDate == null)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_41", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                    if (PrjVisaSign?.IsnVisaType == null)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_55", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                    // The record's DuePerson must equal CurrentDep.Due. A record still owned by
                    // the previous executor cannot be used to complete the task.
                    if (PrjVisaSign?.DuePerson != CurrentDep.Due)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_42", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                }
            }
        }

        /// <summary>
        /// Guards automatic endorsement. This covers status AutoCompletion with either auto-endorse
        /// argument in the mutation context. The previous status must not be final, and each
        /// argument that is present must carry a visa type.
        /// </summary>
        private async Task CheckPrjEndorseTaskAutoEndorseAsync(EntityEntry entry, CancellationToken cancellationToken = default)
        {
            //БИЗНЕС-ЛОГИКА

            if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
            {
                if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.AutoCompletion                                           //4. Автоматическое визирование при закрытии родительской задачи.
                    && (Context.ContainsKey<CustomArgumentAutoEndorse>() || Context.ContainsKey<CustomArgumentAutoEndorseParent>()))
                {
                    if ((await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken)).Where(p => p.IsnLclassif == Original.IsnTaskStatus && p.IsFinal == 1).Any())
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_43", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                    // Both arguments may be present together. Each one is checked independently,
                    // and either one with a null isnVisaType throws TASK_55.
                    if (Context.TryGetValue(out CustomArgumentAutoEndorse autoEndorse))             //App.Visa, clVisaTaskToDraft.IsAutoVisa (Visar).
                    {
                        if (autoEndorse.isnVisaType == null)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_55", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                        }
                    }
                    if (Context.TryGetValue(out CustomArgumentAutoEndorseParent autoEndorseParent))
                    {
                        if (autoEndorseParent.isnVisaType == null)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_55", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Guards AutoCompletion that is not driven by CustomArgumentAutoEndorse. When only
        /// CustomArgumentAutoEndorseParent is present, this check runs as well as the one above, so
        /// a final previous status throws TASK_43 from the earlier check first.
        /// </summary>
        private async Task CheckPrjEndorseTaskAutoCompleteAsync(EntityEntry entry, CancellationToken cancellationToken = default)
        {
            //БИЗНЕС-ЛОГИКА

            if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
            {
                if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.AutoCompletion                       //4. Автоматическое визирование при закрытии родительской задачи.
                    && !Context.ContainsKey<CustomArgumentAutoEndorse>())   //5.	Обработка создания визы у системных экземпляров задачи.
                {
                    if ((await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken)).Where(p => p.IsnLclassif == Original.IsnTaskStatus && p.IsFinal == 1).Any())
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_40", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                }
            }
        }

        /// <summary>
        /// Guards cancellation. A child task needs the parent-task right and a root task needs the
        /// all-task right. The previous status must not be final, and the approval record must have
        /// no RepDate.
        /// </summary>
        private async Task CheckPrjEndorseTaskCancelAsync(EntityEntry entry, CancellationToken cancellationToken = default)
        {
            //ПРАВО И БИЗНЕС-ЛОГИКА

            if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
            {
                if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.Cancel)
                {
                    // Which right is needed depends on whether a parent task was loaded. The two
                    // rights are not interchangeable here, unlike in the edit checks.
                    if (ParentTask != null)
                    {
                        if (!_isParentTaskRight)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                        }
                    }
                    else
                    {
                        if (!_isAllTaskRight)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                        }
                    }
                    if ((await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken)).Where(p => p.IsnLclassif == Original.IsnTaskStatus && p.IsFinal == 1).Any())
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_46", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                    if (PrjVisaSign?.RepDate != null)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_38", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                    }
                }
            }
        }

        /// <summary>
        /// Guards recovery: the status changes to InWork while IsnExec stays the same. Only a child
        /// task can be recovered, with the parent right, and only from Cancel.
        /// </summary>
        private void CheckPrjEndorseTaskRecovery(EntityEntry entry)
        {
            //ПРАВО И БИЗНЕС-ЛОГИКА

            if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
            {
                if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.InWork && !entry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnExec)))
                {
                    if (ParentTask != null)
                    {
                        if (!_isParentTaskRight)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                        }
                    }
                    else
                    {
                        // A root task cannot be recovered at all. The message names the executor
                        // department.
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_47", CurrentDep.ClassifName);
                    }
                    if (Original.IsnTaskStatus != (long)TaskStatusCode.Cancel)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_48", CurrentDep.ClassifName);
                    }
                }
            }
        }

        /// <summary>
        /// Guards deleting a task outside a system operation. Only child tasks may be deleted, with
        /// the parent or all-task right, and only while they were InWork.
        /// </summary>
        private void CheckPrjEndorseTaskRemoveChild(EntityEntry entry)
        {
            //ПРАВО И БИЗНЕС-ЛОГИКА
            if (entry.State == EntityState.Deleted && !Context.ContainsKey<CustomArgumentTaskSystemOperation>())
            {
                if (ParentTask != null)
                {
                    if (!_isParentTaskRight && !_isAllTaskRight)
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
                    }
                }
                else
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_45", CurrentDep.ClassifName);
                }

                if (Original.IsnTaskStatus != (long)TaskStatusCode.InWork)
                {
                    throw BusinessErrorLoc<BusinessLogicException>("TASK_44", PrjRc.FreeNum, PrjRc.PrjDate.ToString("dd.MM.yyyy"));
                }
            }
        }


        //  Обработка логики
        //  ----------------

        /// <summary>
        /// Создание задачи на визирование
        /// </summary>
        /// <returns></returns>
        private async Task PrjEndorseTaskCreateAsync(CancellationToken cancellationToken = default)
        {
            // The base entry is the one added with IsBase true in ApplyPreLogicAsync. Its State
            // was captured then, so saves made by earlier handlers do not change it from Added.
            if (Entries.FirstOrDefault(p => p.IsBase).State == EntityState.Added)
            {
                // When a new child under an endorsement parent asks to auto-complete the parent,
                // the flag is cleared on the sibling that had it. SingleOrDefaultAsync throws if
                // two or more siblings already carry the flag.
                if (ParentTask != null && PrjEndorseTask.AutoCompleteParentTask == true && ParentTask is IPrjEndorseTask)
                {
                    var autoCompeteParentTask = await DataContext.PrjEndorseTasks
                        .Where(p => p.IsnParentTask == ParentTask.IsnProcessTask
                                    && p.AutoCompleteParentTask == true
                                    && p.IsnProcessTask != PrjEndorseTask.IsnProcessTask)
                        .SingleOrDefaultAsync(cancellationToken);

                    if (autoCompeteParentTask != null)
                    {
                        autoCompeteParentTask.AutoCompleteParentTask = false;

                        await SaveChangesAsync(cancellationToken: cancellationToken);
                    }
                }
                // Creating a child moves an InWork parent to Take. A parent in any other status is
                // left as it is.
                if (ParentTask?.IsnTaskStatus == (long)TaskStatusCode.InWork)
                {
                    DataContext.EnsureTracked(ParentTask);
                    ParentTask.IsnTaskStatus = (long)TaskStatusCode.Take;

                    await SaveChangesAsync(cancellationToken: cancellationToken);
                }
                // A sequential task gets its approval record for the executor department at once.
                // A competitive task only gets folder items in each competitor's cabinet, and its
                // approval record is created when someone takes it.
                if (PrjEndorseTask.IsCompetitive == 0)
                {
                    // The two trailing nulls are the values that only
                    // PrjEndorseTaskCreateOrUpdateVisaSignAsync fills in, with the current time
                    // and a visa type.
                    await PrjVisaSignTaskCheckAndAddPrjVisaSignAsync(
                        VisaSignKind.ToSign,
                        CurrentDep.Due,
                        PrjEndorseTask.AllowFileChange,
                        null,
                        null,
                        cancellationToken: cancellationToken);

                    // The new record's key is written to the task and saved on the context
                    // directly. The folder item that is added next refers to that record.
                    if (PrjVisaSign != null)
                    {
                        DataContext.EnsureTracked(PrjEndorseTask);
                        PrjEndorseTask.IsnPrjVisaSign = PrjVisaSign.IsnPrjVisaSign;

                        await DataContext.SaveChangesAsync(cancellationToken);

                        await ProcessTaskCheckAndAddPrjFolderItemAsync(null, PrjVisaSign.IsnPrjVisaSign, null,
                            CurrentDep.IsnCabinet, CabinetFolderKind.ViewingByTask,
                            cancellationToken: cancellationToken);

                        await SaveChangesAsync(cancellationToken: cancellationToken);
                    }
                }
                else
                {
                    // Each competitor's folder item is keyed by its IsnProcessTaskCompetitor, not
                    // by an approval record. The cabinet comes from the competitor's department in
                    // the department cache.
                    foreach (var ptc in PrjEndorseTask.ProcessTaskCompetitors)
                    {
                        Department competitorDep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(ptc.IsnExec, cancellationToken);
                        await ProcessTaskCheckAndAddPrjFolderItemAsync(null, null, ptc.IsnProcessTaskCompetitor,
                            competitorDep.Dep.IsnCabinet, CabinetFolderKind.ViewingByTask,
                            cancellationToken: cancellationToken);
                    }
                    await SaveChangesAsync(cancellationToken: cancellationToken);
                }
            }
        }

        /// <summary>
        /// Handles edits other than status transitions. It moves the approval record after an
        /// executor change, and adjusts competitor folder items after competitor changes. The two
        /// parts are independent, and both can run in one call.
        /// </summary>
        private async Task PrjEndorseTaskModifiedAsync(CancellationToken cancellationToken = default)
        {
            if (IsExecChange)
            {
                var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

                // This compares against the original snapshot as well as the flag. The old
                // record's folder item is removed and saved before the record is deleted, and then
                // a new record is created for the new executor department.
                if (PrjEndorseTask.IsnExec != Original.IsnExec)
                {
                    if (PrjEndorseTask.IsnPrjVisaSign != null)
                    {
                        await ProcessTaskDeletePrjFolderItemAsync(null, PrjEndorseTask.IsnPrjVisaSign, null, cancellationToken);
                        await SaveChangesAsync(cancellationToken: cancellationToken);

                        await PrjVisaSignTaskDeletePrjVisaSignAsync(PrjEndorseTask, cancellationToken);
                    }

                    await PrjVisaSignTaskCheckAndAddPrjVisaSignAsync(
                        VisaSignKind.ToSign,
                        CurrentDep.Due,
                        PrjEndorseTask.AllowFileChange,
                        null,
                        null,
                        cancellationToken: cancellationToken);

                    if (PrjVisaSign != null)
                    {
                        DataContext.EnsureTracked(PrjEndorseTask);
                        PrjEndorseTask.IsnPrjVisaSign = PrjVisaSign.IsnPrjVisaSign;

                        await DataContext.SaveChangesAsync(cancellationToken);

                        await ProcessTaskCheckAndAddPrjFolderItemAsync(null, PrjVisaSign.IsnPrjVisaSign, null,
                            CurrentDep.IsnCabinet, CabinetFolderKind.ViewingByTask,
                            cancellationToken: cancellationToken);

                        await SaveChangesAsync(cancellationToken: cancellationToken);
                    }
                }
            }

            if (IsCompetitorsChange)
            {
                // Folder items of removed competitors are deleted first. The approval record key
                // is passed along with the competitor key, and it may be null.
                foreach (IProcessTaskCompetitor ptc in Entries.Where(p => p.State == EntityState.Deleted && p.Entity is IProcessTaskCompetitor).Select(p => p.Entity))
                {
                    await ProcessTaskDeletePrjFolderItemAsync(null, PrjEndorseTask?.IsnPrjVisaSign, ptc.IsnProcessTaskCompetitor, cancellationToken);
                }

                // The deletions are saved before any additions. A competitor entry that was added
                // and then removed in the same request is handled by state only.
                await SaveChangesAsync(cancellationToken: cancellationToken);
                foreach (IProcessTaskCompetitor ptc in Entries.Where(p => p.State == EntityState.Added && p.Entity is IProcessTaskCompetitor).Select(p => p.Entity))
                {
                    Department competitorDep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(ptc.IsnExec, cancellationToken);
                    await ProcessTaskCheckAndAddPrjFolderItemAsync(null, PrjEndorseTask.IsnPrjVisaSign, ptc.IsnProcessTaskCompetitor,
                        competitorDep.Dep.IsnCabinet, CabinetFolderKind.ViewingByTask,
                        cancellationToken: cancellationToken);
                }

                await SaveChangesAsync(cancellationToken: cancellationToken);
                // A modified competitor whose IsnExec changed has its item moved. The old item is
                // deleted and saved, then a new item is added in the cabinet of the department
                // resolved from the new IsnExec.
                var changedCompetitors = Entries.Where(p => p.State == EntityState.Modified && p.Entity is IProcessTaskCompetitor).ToList();
                foreach (var entryCompetitor in changedCompetitors)
                {
                    if (((IProcessTaskCompetitor)entryCompetitor.Current).IsnExec != ((IProcessTaskCompetitor)entryCompetitor.Original).IsnExec)
                    {
                        var ptc = (IProcessTaskCompetitor)entryCompetitor.Entity;
                        await ProcessTaskDeletePrjFolderItemAsync(null, PrjEndorseTask?.IsnPrjVisaSign, ptc.IsnProcessTaskCompetitor, cancellationToken);
                        await SaveChangesAsync(cancellationToken: cancellationToken);

                        var competitorDep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(((IProcessTaskCompetitor)entryCompetitor.Current).IsnExec, cancellationToken);
                        await ProcessTaskCheckAndAddPrjFolderItemAsync(null, PrjEndorseTask.IsnPrjVisaSign, ptc.IsnProcessTaskCompetitor,
                            competitorDep.Dep.IsnCabinet, CabinetFolderKind.ViewingByTask,
                            cancellationToken: cancellationToken);

                        await SaveChangesAsync(cancellationToken: cancellationToken);
                    }
                }
            }
        }


        /// <summary>
        /// Handles a competitive task taken into Take. It creates the approval record for the
        /// taker, replaces the taker's competitor folder item with one for the record, and removes
        /// every other competitor's folder item.
        /// </summary>
        private async Task PrjEndorseTaskTakeAsync(CancellationToken cancellationToken = default)
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

            if (baseEntry.State == EntityState.Modified && baseEntry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
            {
                if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.Take && PrjEndorseTask.IsCompetitive == 1)
                {
                    await PrjVisaSignTaskCheckAndAddPrjVisaSignAsync(
                            VisaSignKind.ToSign,
                            CurrentDep.Due,
                            PrjEndorseTask.AllowFileChange,
                            null,
                            null,
                            cancellationToken: cancellationToken);

                    if (PrjVisaSign != null)
                    {
                        DataContext.EnsureTracked(PrjEndorseTask);
                        PrjEndorseTask.IsnPrjVisaSign = PrjVisaSign.IsnPrjVisaSign;

                        await DataContext.SaveChangesAsync(cancellationToken);
                    }

                    // First throws if no competitor entry has an IsnExec equal to the new
                    // executor.
                    var processTaskCompetitor = Entries.Get<IProcessTaskCompetitor>()
                        .Where(p => p.IsnExec == PrjEndorseTask.IsnExec)
                        .First();

                    var competitorDep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(processTaskCompetitor.IsnExec, cancellationToken);

                    // The taker's competitor item and the new record item go to the same cabinet,
                    // the taker department's cabinet from the cache.
                    await ProcessTaskDeletePrjFolderItemAsync(null, null, processTaskCompetitor.IsnProcessTaskCompetitor, cancellationToken);

                    await ProcessTaskCheckAndAddPrjFolderItemAsync(null, PrjEndorseTask.IsnPrjVisaSign, null,
                        competitorDep.Dep.IsnCabinet, CabinetFolderKind.ViewingByTask,
                        cancellationToken: cancellationToken);

                    await SaveChangesAsync(cancellationToken: cancellationToken);

                    // Every competitor other than the taker loses its folder item, so the task
                    // disappears from their cabinets until it is returned.
                    var delList = Entries.Get<IProcessTaskCompetitor>()
                        .Where(p => p.IsnExec != PrjEndorseTask.IsnExec)
                        .ToList();
                    foreach (var processTask in delList)
                    {
                        await ProcessTaskDeletePrjFolderItemAsync(null, null, processTask.IsnProcessTaskCompetitor,
                            cancellationToken);
                    }

                    await SaveChangesAsync(cancellationToken: cancellationToken);
                }
            }
        }


        /// <summary>
        /// Cancels direct child endorsement tasks that are still open. The join with the status
        /// classifier keeps only children whose status row has IsFinal 0, so children with a final
        /// status, or a status missing from the classifier, are left untouched.
        /// </summary>
        private async Task PrjEndorseTaskCancelChildAsync(CancellationToken cancellationToken = default)
        {
            var endorseTasks = await DataContext.PrjEndorseTasks
                .Where(p => p.IsnParentTask == PrjEndorseTask.IsnProcessTask)
                .Join(DataContext.ProcessTaskStatusCls.Where(p => p.IsFinal == 0),
                    p => p.IsnTaskStatus,
                    s => s.IsnLclassif,
                    (p, s) => p)
                .ToListAsync(cancellationToken);

            if (endorseTasks.Any())
            {
                foreach (var endorseTask in endorseTasks)
                {
                    // Only the status is changed. The change is saved together with all other
                    // cancelled children in one inherited SaveChangesAsync call.
                    endorseTask.IsnTaskStatus = (long)TaskStatusCode.Cancel;
                }

                await SaveChangesAsync(cancellationToken: cancellationToken);
            }
        }
        /// <summary>
        /// Removes the folder items of a task that is finishing or being deleted. A competitive
        /// task that was still InWork only has competitor items, which are removed one by one. Any
        /// other task has a single item for its approval record.
        /// </summary>
        private async Task PrjEndorseTaskDeletePrjFolderItemFinalAsync(CancellationToken cancellationToken = default)
        {
            if (PrjEndorseTask.IsCompetitive == 1 && Original.IsnTaskStatus == (long)TaskStatusCode.InWork)
            {
                var delProcessTask = Entries.Get<IProcessTaskCompetitor>().ToList();
                foreach (var processTask in delProcessTask)
                {
                    await ProcessTaskDeletePrjFolderItemAsync(null, null, processTask.IsnProcessTaskCompetitor,
                        cancellationToken);
                }
                await SaveChangesAsync(cancellationToken: cancellationToken);
            }
            else
            {
                await ProcessTaskDeletePrjFolderItemAsync(null, PrjEndorseTask.IsnPrjVisaSign, null,
                    cancellationToken);
                await SaveChangesAsync(cancellationToken: cancellationToken);
            }
        }

        /// <summary>
        /// Handles a return of a competitive task (status back to InWork, executor cleared). It
        /// cancels open children, swaps the record's folder item back for competitor items, and
        /// deletes the approval record last.
        /// </summary>
        private async Task PrjEndorseTaskReturnAsync(CancellationToken cancellationToken = default)     //!
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

            if (baseEntry.State == EntityState.Modified)
            {
                if (PrjEndorseTask.IsCompetitive == 1
                    && baseEntry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus))
                    && PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.InWork
                    && baseEntry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnExec)))
                {
                    if (PrjEndorseTask.IsnExec == null)
                    {
                        await PrjEndorseTaskCancelChildAsync(cancellationToken);

                        var competitors = Entries.Get<IProcessTaskCompetitor>().ToList();

                        // This is the competitor row of the executor who held the task. It is
                        // found by the original IsnExec and may be absent.
                        var editorCompetitor = competitors.Where(p => p.IsnExec == Original.IsnExec).FirstOrDefault();

                        // That competitor's department is loaded through the Exec reference rather
                        // than through the department cache used for the other competitors.
                        var competitorDepOriginal = editorCompetitor == null ? null : await DataContextHelper.GetEntityFromReferenceAsync(editorCompetitor,
                            p => p.Exec, cancellationToken);

                        await ProcessTaskDeletePrjFolderItemAsync(null, PrjEndorseTask.IsnPrjVisaSign, null,
                            cancellationToken);

                        if (editorCompetitor != null)
                            await ProcessTaskCheckAndAddPrjFolderItemAsync(null, null, editorCompetitor.IsnProcessTaskCompetitor,
                                competitorDepOriginal.IsnCabinet, CabinetFolderKind.ViewingByTask,
                                cancellationToken: cancellationToken);

                        await SaveChangesAsync(cancellationToken: cancellationToken);

                        // Every other competitor gets its folder item back, so the task reappears
                        // in their cabinets.
                        var delList = competitors.Where(p => p.IsnExec != Original.IsnExec).ToList();
                        foreach (var ptc in delList)
                        {
                            var competitorDep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(ptc.IsnExec, cancellationToken);
                            await ProcessTaskCheckAndAddPrjFolderItemAsync(null, null, ptc.IsnProcessTaskCompetitor,
                                competitorDep.Dep.IsnCabinet, CabinetFolderKind.ViewingByTask,
                                cancellationToken: cancellationToken);
                        }
                        await SaveChangesAsync(cancellationToken: cancellationToken);

                        // The record is deleted only after its folder item is gone and the
                        // competitor items are saved.
                        await PrjVisaSignTaskDeletePrjVisaSignAsync(PrjEndorseTask, cancellationToken);
                    }
                }
            }
        }

        /// <summary>
        /// Handles an executor passing the task on to another executor. The same approval record is
        /// reassigned to the new executor department. Depending on the context argument, open
        /// children are cancelled and the record's content and files are kept or reset.
        /// </summary>
        private async Task PrjEndorseTaskTransferAsync(CancellationToken cancellationToken = default)
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);
            if (baseEntry.State == EntityState.Modified && baseEntry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnExec)))
            {
                if (Original.IsnExec != null && PrjEndorseTask.IsnExec != null)
                {
                    if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.InWork && (_isAllTaskRight || _isParentTaskRight)) return;

                    var isCloseChild = false;
                    var isTransferVisa = false;
                    // Without CustomArgumentEndorseTaskAdd, both options stay false. In that case
                    // children are kept and the record is reset.
                    if (Context.TryGetValue(out CustomArgumentEndorseTaskAdd argument))             //App.Visa, clVisaTaskToDraft.IsAutoVisa (Visar).
                    {
                        isCloseChild = argument.isCloseChild;
                        isTransferVisa = argument.isTransferVisa;
                    }
                    if (isCloseChild)
                    {
                        await PrjEndorseTaskCancelChildAsync(cancellationToken);
                    }

                    // The folder item in the previous executor's cabinet is removed before the
                    // record changes owner.
                    await ProcessTaskDeletePrjFolderItemAsync(null, PrjEndorseTask.IsnPrjVisaSign, null,
                            cancellationToken);

                    // DuePerson follows the new executor. Unless the visa is transferred, the
                    // result fields are cleared and the record is stamped as inserted and updated
                    // now, by the current user.
                    DataContext.EnsureTracked(PrjVisaSign);
                    PrjVisaSign.DuePerson = CurrentDep.Due;
                    if (!isTransferVisa)
                    {
                        PrjVisaSign.RepDate = null;
                        PrjVisaSign.IsnVisaType = null;
                        PrjVisaSign.RepText = null;
                        PrjVisaSign.Note = null;
                        PrjVisaSign.ReserveFolderFlag = 0;
                        PrjVisaSign.InsDate = PrjVisaSign.UpdDate =
                            await DbDateTime.UtcNowAsync(cancellationToken);
                        PrjVisaSign.InsWho = PrjVisaSign.UpdWho = UserId;
                    }

                    await DataContext.SaveChangesAsync(cancellationToken);

                    if (!isTransferVisa)
                    {
                        // When the record is reset, its attachments with RefFileType 5 and
                        // IsnObject equal to the record key are marked deleted as well.
                        foreach (var rf in await DataContext.RefFiles
                            .Where(p => p.RefFileType == 5 && p.IsnObject == PrjVisaSign.IsnPrjVisaSign)
                            .ToListAsync(cancellationToken))
                        {
                            DataContext.SetDeletedState(rf);
                        }

                        await SaveChangesAsync(cancellationToken: cancellationToken);
                    }

                    // The reassigned record gets a folder item in the new executor department's
                    // cabinet.
                    await ProcessTaskCheckAndAddPrjFolderItemAsync(null, PrjVisaSign.IsnPrjVisaSign, null,
                    CurrentDep.IsnCabinet, CabinetFolderKind.ViewingByTask,
                    cancellationToken: cancellationToken);

                    await SaveChangesAsync(cancellationToken: cancellationToken);
                }
            }
        }

        /// <summary>
        /// Handles completion. The record's folder item is removed only when
        /// CustomArgumentRemoveFromCabinet is present in the context. Open children are cancelled
        /// in every case.
        /// </summary>
        private async Task PrjEndorseTaskCompleteAsync(CancellationToken cancellationToken = default)   //!
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

            if (baseEntry.State == EntityState.Modified && baseEntry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
            {
                if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.Complete)
                {
                    if (Context.ContainsKey<CustomArgumentRemoveFromCabinet>())
                    {
                        await ProcessTaskDeletePrjFolderItemAsync(null, PrjEndorseTask.IsnPrjVisaSign, null,
                            cancellationToken);
                        await SaveChangesAsync(cancellationToken: cancellationToken);
                    }

                    await PrjEndorseTaskCancelChildAsync(cancellationToken);
                }
            }
        }

        private async Task PrjEndorseTaskCreateOrUpdateVisaSignAsync(long? isnVisaType, CancellationToken cancellationToken = default)
        {
            // With no approval record, the first competitor by key becomes the executor, and a
            // record is created with today's date and the given visa type and linked to the task.
            // If there are no competitors, GetDepartmentAsync gets a null key, and when it returns
            // null nothing is created.
            if (PrjVisaSign == null)
            {
                var competitors = await DataContextHelper.GetCollectionAsync(PrjEndorseTask, p => p.ProcessTaskCompetitors,
                    cancellationToken);
                var isnExec = competitors.OrderBy(p => p.IsnProcessTaskCompetitor).Select(p => p.IsnExec).FirstOrDefault();
                var firstDep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(isnExec, cancellationToken);
                if (firstDep != null)
                {
                    DataContext.EnsureTracked(PrjEndorseTask);
                    // The first competitor becomes the executor and is saved before the record is
                    // created. Unlike the other calls, this one passes the current database time,
                    // the visa type and MutationLogicErrors.MVISA_1.
                    PrjEndorseTask.IsnExec = isnExec;
                    await DataContext.SaveChangesAsync(cancellationToken);
                    await PrjVisaSignTaskCheckAndAddPrjVisaSignAsync(
                        VisaSignKind.ToSign,
                        firstDep.Dep.Due,
                        PrjEndorseTask.AllowFileChange,
                        await DbDateTime.UtcNowAsync(cancellationToken),
                        isnVisaType,
                        MutationLogicErrors.MVISA_1,
                        cancellationToken);
                    PrjEndorseTask.IsnPrjVisaSign = PrjVisaSign.IsnPrjVisaSign;
                    await DataContext.SaveChangesAsync(cancellationToken);
                }
            }
            else
            {
                // With an existing record, RepDate is set to the database time and the visa type
                // is replaced. A null Note becomes the MVISA_1 text, or an empty string if that
                // text is null, while a note such as "ok" becomes "ok ". The save carries
                // CustomArgumentLogicFromTask.
                DataContext.EnsureTracked(PrjVisaSign);
                PrjVisaSign.RepDate = await DbDateTime.UtcNowAsync(cancellationToken);
                PrjVisaSign.IsnVisaType = isnVisaType;
                PrjVisaSign.Note = PrjVisaSign.Note == null ? (MutationLogicErrors.MVISA_1 ?? "") : (PrjVisaSign.Note + " ");
                await SaveChangesAsync(context =>
                {
                    context.AddArgument(new CustomArgumentLogicFromTask());
                }, cancellationToken);
            }
        }

        /// <summary>
        /// Handles AutoCompletion driven by CustomArgumentAutoEndorse. It removes folder items,
        /// creates or fills the approval record with the argument's visa type, and cancels open
        /// children, in that order.
        /// </summary>
        private async Task PrjEndorseTaskAutoEndorseAsync(CancellationToken cancellationToken = default)
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

            if (baseEntry.State == EntityState.Modified && baseEntry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
            {
                if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.AutoCompletion                                           //4. Автоматическое визирование при закрытии родительской задачи.
                    && Context.TryGetValue(out CustomArgumentAutoEndorse autoEndorse))          //App.Visa, clVisaTaskToDraft.IsAutoVisa (Visar).
                {
                    await PrjEndorseTaskDeletePrjFolderItemFinalAsync(cancellationToken);

                    await PrjEndorseTaskCreateOrUpdateVisaSignAsync(autoEndorse.isnVisaType, cancellationToken);

                    await PrjEndorseTaskCancelChildAsync(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Handles AutoCompletion driven by CustomArgumentAutoEndorseParent. It fills the approval
        /// record, copies the attachments of the record named by the argument onto this task's
        /// record, and cancels open children.
        /// </summary>
        private async Task PrjEndorseTaskAutoEndorseParentAsync(CancellationToken cancellationToken = default)
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);
            if (baseEntry.State == EntityState.Modified)
            {
                if (baseEntry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
                {
                    if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.AutoCompletion                                       //4. Автоматическое визирование при закрытии родительской задачи.
                        && Context.TryGetValue(out CustomArgumentAutoEndorseParent autoEndorseParent))   //App.Visa, clVisaTaskToDraft.IsAutoVisa (Visar).
                    {
                        await PrjEndorseTaskCreateOrUpdateVisaSignAsync(autoEndorseParent.isnVisaType, cancellationToken);
                        // The source attachments are read with AsNoTracking, so the loaded rows
                        // stay untracked and only the new copies are added to the context.
                        var refFilesOrig = await DataContext.RefFiles.Where(p => p.RefFileType == 5 && p.IsnObject == autoEndorseParent.isnPrjVisaSign).AsNoTracking().ToListAsync(cancellationToken);
                        if (refFilesOrig.Any())
                        {
                            // One mutation context is shared by every content copy and by the
                            // final save.
                            var context = GetMutationContext(cancellationToken);
                            foreach (var o in refFilesOrig)
                            {
                                var refFile = DataContext.CreateRefFile();
                                refFile.Name = o.Name;
                                // The copies point at this task's approval record key, which
                                // PrjEndorseTaskCreateOrUpdateVisaSignAsync has just set or kept.
                                // RefFileType 5 matches the type used to select the source files.
                                refFile.IsnObject = PrjEndorseTask.IsnPrjVisaSign;
                                refFile.RefFileType = 5;
                                refFile.AccessMode = o.AccessMode;
                                refFile.Securlevel = o.Securlevel;
                                refFile.IsnFileType = o.IsnFileType;
                                refFile.Tag = o.Tag;
                                refFile.EpguFlag = o.EpguFlag;
                                refFile.IsHidden = o.IsHidden;
                                refFile.DontdelFlag = o.DontdelFlag;
                                refFile.SendEnabled = o.SendEnabled;
                                refFile.ApplyEds = o.ApplyEds;
                                // The content is not copied here but set to use the original's
                                // content as its source, within the shared context.
                                refFile.Contents.SetSource(o.Contents, context);
                                DataContext.SetAddedState(refFile);
                                // The access entries of each source file are copied to its new
                                // copy before the single save.
                                await DataContextHelper.RefFileHelper(refFile).CopyRefFileAccessesAsync(o, cancellationToken);
                            }
                            // All copies are saved in one call with the service provider and the
                            // shared mutation context.
                            await DataContext.SaveChangesAsync(ServiceProvider, context);
                        }

                        await PrjEndorseTaskCancelChildAsync(cancellationToken);
                    }
                }
            }
        }

        /// <summary>
        /// Handles AutoCompletion without CustomArgumentAutoEndorse. It removes folder items and
        /// cancels open children, and leaves the approval record as it is. With
        /// CustomArgumentAutoEndorseParent present, this handler also runs after the parent
        /// handler.
        /// </summary>
        private async Task PrjEndorseTaskAutoCompleteAsync(CancellationToken cancellationToken = default)
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

            if (baseEntry.State == EntityState.Modified && baseEntry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
            {
                if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.AutoCompletion                                           //4. Автоматическое визирование при закрытии родительской задачи.
                    && !Context.ContainsKey<CustomArgumentAutoEndorse>())       //5.	Обработка создания визы у системных экземпляров задачи.
                {
                    await PrjEndorseTaskDeletePrjFolderItemFinalAsync(cancellationToken);

                    await PrjEndorseTaskCancelChildAsync(cancellationToken);
                }
            }
        }

        private async Task PrjEndorseTaskCancelAsync(CancellationToken cancellationToken = default)
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

            if (baseEntry.State == EntityState.Modified && baseEntry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
            {
                if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.Cancel)
                {
                    // The subtasks first: deleting this task's visa deletes the visas under it,
                    // which their open subtasks still name.
                    await PrjEndorseTaskCancelChildAsync(cancellationToken);

                    // Folder items are removed before the record itself. A competitive task
                    // cancelled while still InWork only has competitor items.
                    await PrjEndorseTaskDeletePrjFolderItemFinalAsync(cancellationToken);

                    // The approval record is deleted last. For a competitive task that was never
                    // taken there may be no record.
                    await PrjVisaSignTaskDeletePrjVisaSignAsync(PrjEndorseTask, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Handles recovery from Cancel to InWork with an unchanged executor. A competitive task
        /// with no executor gets its competitor folder items back. A task with an executor gets a
        /// new approval record and its folder item.
        /// </summary>
        private async Task PrjEndorseTaskRecoveryAsync(CancellationToken cancellationToken = default)
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

            if (baseEntry.State == EntityState.Modified && baseEntry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnTaskStatus)))
            {
                if (PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.InWork
                    && !baseEntry.AnyFieldsChanged(nameof(PrjEndorseTask.IsnExec)))
                {
                    // The competitive branch is chosen by an empty executor. A competitive task
                    // that was cancelled after being taken keeps its IsnExec, so it takes the
                    // second branch.
                    if (PrjEndorseTask.IsCompetitive == 1 && PrjEndorseTask.IsnExec == null)
                    {
                        var competitors = Entries.Get<IProcessTaskCompetitor>().ToList();

                        foreach (var ptc in competitors)
                        {
                            var competitorDep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(ptc.IsnExec, cancellationToken);
                            await ProcessTaskCheckAndAddPrjFolderItemAsync(null, null, ptc.IsnProcessTaskCompetitor,
                                competitorDep.Dep.IsnCabinet, CabinetFolderKind.ViewingByTask,
                                cancellationToken: cancellationToken);
                        }

                        await SaveChangesAsync(cancellationToken: cancellationToken);
                    }
                    else if (PrjEndorseTask.IsnExec != null)
                    {
                        await PrjVisaSignTaskCheckAndAddPrjVisaSignAsync(
                            VisaSignKind.ToSign,
                            CurrentDep.Due,
                            PrjEndorseTask.AllowFileChange,
                            null,
                            null,
                            cancellationToken: cancellationToken);

                        if (PrjVisaSign != null)
                        {
                            DataContext.EnsureTracked(PrjEndorseTask);
                            PrjEndorseTask.IsnPrjVisaSign = PrjVisaSign.IsnPrjVisaSign;

                            await DataContext.SaveChangesAsync(cancellationToken);

                            await ProcessTaskCheckAndAddPrjFolderItemAsync(null, PrjVisaSign.IsnPrjVisaSign, null,
                                CurrentDep.IsnCabinet, CabinetFolderKind.ViewingByTask,
                                cancellationToken: cancellationToken);

                            await SaveChangesAsync(cancellationToken: cancellationToken);
                        }
                    }
                }
            }
        }

        private async Task PrjEndorseTaskRemoveChildAsync(CancellationToken cancellationToken = default)
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

            // For deletions, the values are read from the original snapshot (the base entry keeps
            // only their dictionaries), because the current values belong to an entity that is
            // being removed.
            IPrjEndorseTask prjEndorseTask = Original;
            if (baseEntry.State == EntityState.Deleted
                    && !Context.ContainsKey<CustomArgumentTaskSystemOperation>())
            {
                // Only children that are InWork are deleted, one by one. Children in any other
                // status keep pointing to the removed parent.
                var childTasks = await DataContext.PrjEndorseTasks
                    .Where(p => p.IsnParentTask == prjEndorseTask.IsnProcessTask && p.IsnTaskStatus == (long)TaskStatusCode.InWork).ToListAsync(cancellationToken);

                if (childTasks.Any())
                {
                    foreach(var childTask in childTasks)
                    {
                        DataContext.SetDeletedState(childTask);
                    }
                    await SaveChangesAsync(cancellationToken: cancellationToken);
                }

                // This reads PrjEndorseTask and Original. For a deleted entity, the current values
                // are the ones being removed.
                await PrjEndorseTaskDeletePrjFolderItemFinalAsync(cancellationToken);
                
                await PrjVisaSignTaskDeletePrjVisaSignAsync(prjEndorseTask, cancellationToken);
            }
        }

        /// <summary>
        /// Handles deletion as a system operation. Every child is deleted regardless of status, and
        /// the save carries CustomArgumentTaskSystemOperation, so the children's own deletions,
        /// where they pass through this class, take this branch rather than the RemoveChild checks.
        /// </summary>
        private async Task PrjEndorseTaskRemoveAsync(CancellationToken cancellationToken = default)
        {
            var baseEntry = Entries.FirstOrDefault(p => p.IsBase);

            IPrjEndorseTask prjEndorseTask = Original;
            if (baseEntry.State == EntityState.Deleted
                    && Context.ContainsKey<CustomArgumentTaskSystemOperation>())  //Database.clDeloTask.cs.DeleteTask
            {

                var childTasks = await DataContext.PrjEndorseTasks
                    .Where(p => p.IsnParentTask == prjEndorseTask.IsnProcessTask).ToListAsync(cancellationToken);

                if (childTasks.Any())
                {
                    foreach (var childTask in childTasks)
                    {
                        DataContext.SetDeletedState(childTask);
                    }
                    await SaveChangesAsync(context =>
                    {
                        context.AddArgument(new CustomArgumentTaskSystemOperation());
                    }, cancellationToken);
                }

                await PrjEndorseTaskDeletePrjFolderItemFinalAsync(cancellationToken);

                await PrjVisaSignTaskDeletePrjVisaSignAsync(prjEndorseTask, cancellationToken);

            }
        }


        //  Переопределенные методы
        //  -----------------------

        /// <inheritdoc />
        protected override async Task ApplyPreLogicAsync(
            EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            // The base pre-logic runs first.
            await base.ApplyPreLogicAsync(entityEntry, cancellationToken);


            //Получение исходной задачи на визирование и регистрация в dataContext

            PrjEndorseTask = (IPrjEndorseTask)entityEntry.Entity;
            Original = DataContextHelper.GetOriginalEntity(PrjEndorseTask);
            // The task is registered as the base entry, with its state and its original and
            // current values captured now. Every handler later finds it through IsBase and reads
            // this captured state.
            Entries.Add(new MutationEntry(
                entityEntry.Entity,
                entityEntry.State,
                true,
                entityEntry.OriginalValues,
                entityEntry.CurrentValues,
                false));

            //Получение связанных с задачей конкурентов

            foreach (var processTaskCompetitor in
                (await DataContext.ProcessTaskCompetitors.Where(p => p.IsnProcessTask == PrjEndorseTask.IsnProcessTask)
                                                         .AsNoTracking().ToListAsync(cancellationToken)).Union(PrjEndorseTask.ProcessTaskCompetitors.ToList()))
            {
                // Each competitor, whether stored or in the task's collection, is registered as a
                // non-base entry. Entries.Get<IProcessTaskCompetitor>() in the checks and handlers
                // reads from this set.
                var entry = DataContext.Entry(processTaskCompetitor);
                Entries.Add(new MutationEntry(
                    entry.Entity,
                    entry.State,
                    false,
                    entry.OriginalValues,
                    entry.CurrentValues,
                    false));
            }

            //Получение связанной записи контроля

            PrjRc = await DataContextHelper.GetEntityByPrimaryKeyAsync<IPrjRc>(PrjEndorseTask.IsnObj, cancellationToken);

            //Получение сервиса записи контроля

            PrjRcSecurityService = DataContextHelper.PrjRcSecurity(PrjRc);

            //Получение родительской задачи на визирование

            if (PrjEndorseTask.IsnParentTask != null)
            {
                // The parent task is loaded through the reference. Its executor department becomes
                // ParentDep, which is null when the cache returns no department.
                ParentTask = await DataContextHelper.GetEntityFromReferenceAsync(PrjEndorseTask, p => p.ParentTask,
                        cancellationToken);

                var parentDep =
                    await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(ParentTask.IsnExec, cancellationToken);

                ParentDep = parentDep?.Dep;
            }

            // Both the parent and the task must have KindObj 7. Any other value raises
            // InvalidOperationException with the SystemErrors.InvalidKindObj message, before any
            // executor is resolved.
            if (ParentTask != null && ParentTask.KindObj != 7)
            {
                throw new InvalidOperationException(string.Format(SystemErrors.InvalidKindObj, ParentTask.KindObj, 7L));
            }

            if (PrjEndorseTask.KindObj != 7)
            {
                throw new InvalidOperationException(string.Format(SystemErrors.InvalidKindObj, PrjEndorseTask.KindObj, 7L));
            }

            var bpmFunctionsOverride = ServiceProvider.GetRequiredService<IBpmFunctionsOverride>();

            // These two calls run before IsnExec is read below. Whatever they assign to the task's
            // executor is what CurrentDep is resolved from.
            SetInstanceComponentParamExec(PrjEndorseTask);
            await bpmFunctionsOverride.ReplaceRoleExecAsync(entityEntry, cancellationToken);

            // Falls back to the original executor when the new one is null. For example, returning
            // a task taken by executor 42 sets IsnExec to null, yet CurrentDep is still 42's
            // department.
            IsnExec = PrjEndorseTask.IsnExec;
            if (IsnExec == null)
            {
                IsnExec = Original.IsnExec;
            }

            //Получение отдела на которого назначается задача (IsnExec)

            if (IsnExec != null)
            {
                var isnExecDep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(IsnExec, cancellationToken);

                CurrentDep = isnExecDep.Dep;
            }

            //Получение результата работы задачи (если есть)

            if (PrjEndorseTask.IsnPrjVisaSign != null)
            {
                // The approval record must belong to CurrentDep. A record still owned by the
                // original executor is accepted while the executor is changing, because the
                // handlers move it afterwards. Any other mismatch raises
                // InvalidOperationException.
                PrjVisaSign = await DataContextHelper.GetEntityFromReferenceAsync(PrjEndorseTask, p => p.PrjVisaSign, cancellationToken);

                if (PrjVisaSign.DuePerson != CurrentDep.Due)
                {
                    var error = true;

                    // The original executor's department is checked only when the executor
                    // actually changed and the original was not null.
                    if (Original.IsnExec != null && Original.IsnExec != IsnExec)
                    {
                        var originalDep = await DataContextHelper.DepartmentCachingService.GetDepartmentAsync(Original.IsnExec, cancellationToken);

                        if (PrjVisaSign.DuePerson == originalDep.Dep.Due)
                        {
                            error = false;
                        }
                    }

                    if (error)
                    {
                        throw new InvalidOperationException(string.Format(SystemErrors.EXEC_NOT_EQUAL, Model.Properties.Resources.PrjEndorseTask_name, Model.Properties.Resources.PrjVisaSign_name));
                    }
                }
            }

            //Проверка на наличие обязательного реквизита

            if (entityEntry.State == EntityState.Modified)
            {
                // A task that is being changed must already have its approval record, with four
                // exceptions: cancelling to status 5, a competitive task being taken from status 1
                // to status 2, a competitive task staying in or returning to status 1, and a
                // cancelled task being restored to status 1 (its recovery makes a new record). In
                // those cases PrjVisaSign can still be null.
                if (PrjEndorseTask.IsnTaskStatus != (long)TaskStatusCode.Cancel                      //5. Закрытие (аннулирование) визирующей задачи
                    && !(PrjEndorseTask.IsCompetitive == 1 && Original.IsnTaskStatus == (long)TaskStatusCode.InWork && PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.Take)      //Возврат и Взятие
                    && !(PrjEndorseTask.IsCompetitive == 1 && PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.InWork)      //Переуступка
                    && !(Original.IsnTaskStatus == (long)TaskStatusCode.Cancel && PrjEndorseTask.IsnTaskStatus == (long)TaskStatusCode.InWork)
                    && PrjVisaSign == null)
                {
                    // Raised as InvalidOperationException with SystemErrors.EXEC_NOT_FOUND, rather
                    // than as a localized business error.
                    throw new InvalidOperationException(string.Format(SystemErrors.EXEC_NOT_FOUND, Model.Properties.Resources.PrjEndorseTask_name));
                }
            }
        }

        protected override async Task CheckRightsAsync(
            EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            // Without read access to the project record, nothing else is evaluated and OTHER_76 is
            // thrown.
            if (!await PrjRcSecurityService.CanReadAsync(cancellationToken))
                throw BusinessErrorLoc<BusinessLogicException>("OTHER_76");

            // The create right comes from the BpmProcManage tech right, not from department
            // rights.
            _isCreateRight = User.HasTechRight(TechRightDelo.BpmProcManage);

            if (CurrentDep != null)
            {
                // The executor-department right is the project-visa right on CurrentDep.Due.
                // Without an executor department it is false.
                _isUserTaskRight = await UserRightsHelperService.HasDeloRightForAsync(AbsoluteRightDelo.VisaProject, CurrentDep.Due,
                    cancellationToken);
            }
            else
            {
                _isUserTaskRight = false;
            }

            if (ParentDep != null)
            {
                // An endorsement parent requires the project-visa right on its department, a
                // signing parent requires the project-sign right, and any other parent type yields
                // false.
                _isParentTaskRight = ParentTask is IPrjEndorseTask
                    ? await UserRightsHelperService.HasDeloRightForAsync(AbsoluteRightDelo.VisaProject, ParentDep.Due,
                        cancellationToken)
                    : ParentTask is IPrjSignTask && await UserRightsHelperService.HasDeloRightForAsync(AbsoluteRightDelo.SignProject, ParentDep.Due,
                        cancellationToken);
            }
            else
            {
                _isParentTaskRight = false;
            }

            _isAllTaskRight = await PrjRcSecurityService.CanManageEndorseAsync(cancellationToken);
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Only the task's in-memory competitor collection is inspected. A competitor counts as
            // changed when its IsnExec or IsnProcessTask was modified, or when it is added or
            // deleted.
            foreach (var item in PrjEndorseTask.ProcessTaskCompetitors)
            {
                var entryProcessTaskCompetitor = DataContext.Entry(item);
                if (entryProcessTaskCompetitor.AnyFieldsChanged(nameof(IProcessTaskCompetitor.IsnExec), nameof(IProcessTaskCompetitor.IsnProcessTask))
                    || entryProcessTaskCompetitor.State == EntityState.Added || entryProcessTaskCompetitor.State == EntityState.Deleted)
                {
                    IsCompetitorsChange = true;
                }
            }
            if (IsCompetitorsChange)
            {
                // A competitor-only change still stamps the task as updated, using the database
                // time and the current user.
                PrjEndorseTask.UpdWho = UserId;
                PrjEndorseTask.UpdDate = await DbDateTime.UtcNowAsync(cancellationToken);
            }

            // Only a new root task takes the create check. A new child task goes through the full
            // sequence, where the subordinate check applies, and the edit check also applies if
            // competitors changed.
            if (entityEntry.State == EntityState.Added && ParentTask == null)
            {
                await CheckPrjEndorseTaskCreateAsync(cancellationToken);
            }
            else
            {
                // The checks run in this order and each throws on the first rule it breaks. Each
                // one applies only to the state or status transition it tests, so most of them do
                // nothing for a given request.
                await CheckPrjEndorseTaskModifiedAsync(entityEntry, cancellationToken);
                await CheckPrjEndorseTaskSubordinateCreateAsync(entityEntry, cancellationToken);
                CheckPrjEndorseTaskTake(entityEntry);                                       //6. Взятие задачи на визирование на контроль.
                CheckPrjEndorseTaskReturn(entityEntry);                                     //7. Возврат (на доработку) задачи на визирование на контроль.
                CheckPrjEndorseTaskTransfer(entityEntry);                                   //8. Переуступка задачи на визирование контроллером записи контроля.
                await CheckPrjEndorseTaskCompleteAsync(entityEntry, cancellationToken);                                 //9. Визирование документа.
                await CheckPrjEndorseTaskAutoEndorseAsync(entityEntry, cancellationToken);                              //4. Автоматическое визирование при закрытии родительской задачи.
                await CheckPrjEndorseTaskAutoCompleteAsync(entityEntry, cancellationToken);                             //5. Обработка создания визы у системных экземпляров задачи.
                await CheckPrjEndorseTaskCancelAsync(entityEntry, cancellationToken);                                   //10. Закрытие (аннулирование) визирующей задачи.
                CheckPrjEndorseTaskRecovery(entityEntry);                                   //11. Восстановление визирующей задачи.
                CheckPrjEndorseTaskRemoveChild(entityEntry);
            }
        }

        public async override Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // The edit handler runs first, using the flags from the post-logic checks. The
            // remaining handlers each act only on their own state or status transition. The
            // process event is registered last, after all saves.
            await PrjEndorseTaskModifiedAsync(cancellationToken);
            await PrjEndorseTaskCreateAsync(cancellationToken);                              //1. Создание задачи на визирование.
            await PrjEndorseTaskTakeAsync(cancellationToken);                                //6. Взятие задачи на визирование на контроль.
            await PrjEndorseTaskReturnAsync(cancellationToken);                              //7. Возврат (на доработку) задачи на визирование на контроль.
            await PrjEndorseTaskTransferAsync(cancellationToken);                            //8. Переуступка задачи на визирование контроллером записи контроля.
            await PrjEndorseTaskCompleteAsync(cancellationToken);                            //9. Визирование документа.
            await PrjEndorseTaskAutoEndorseAsync(cancellationToken);                              //4. Автоматическое визирование при закрытии родительской задачи.
            await PrjEndorseTaskAutoEndorseParentAsync(cancellationToken);
            await PrjEndorseTaskAutoCompleteAsync(cancellationToken);                             //5. Обработка создания визы у системных экземпляров задачи.
            await PrjEndorseTaskCancelAsync(cancellationToken);                                   //10. Закрытие (аннулирование) визирующей задачи.
            await PrjEndorseTaskRecoveryAsync(cancellationToken);                            //11. Восстановление визирующей задачи.
            await PrjEndorseTaskRemoveChildAsync(cancellationToken);
            await PrjEndorseTaskRemoveAsync(cancellationToken);
            await RegisterProcessEventAsync(PrjEndorseTask, cancellationToken);
        }
    }
}
