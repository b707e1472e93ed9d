/*
 * Shared base for process task mutation logic. Pre-logic stores the entity being changed as
 * ProcessTask, which derived logic reads along with the project, department and parent task
 * fields. Folder-item helpers pass the project's id to MutationHelper. RegisterProcessEventAsync
 * records a process event when the task's status changes to a final one.
 * SetInstanceComponentParamExec clears the parameter executor when the executor is removed.
 * ProcessTaskKeys maps a parent interface to its key property and the kind value that the
 * polymorphic corrector writes onto tasks.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public abstract class ProcessTaskMutationLogic : BaseMutationLogic
    {
        protected PrjRcSecurityService PrjRcSecurityService { get; set; }

        protected IPrjRc PrjRc;
        protected IDepartment CurrentDep;
        protected IProcessTask ParentTask;

        protected IProcessTask ProcessTask;
        protected IDepartment ParentDep;

        protected long? IsnExec;

        public ProcessTaskMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        public async Task<IPrjFolderItem> ProcessTaskCheckAndAddPrjFolderItemAsync(long? isnPrjExec, long? isnPrjVisaSign, long? isnProcessTaskCompetitor, long? isnCabinet, CabinetFolderKind folderKind, CancellationToken cancellationToken = default)
        {
            // PrjRc must already be set, because its IsnPrj scopes the folder item.
            return await MutationHelper.Value.CheckAndAddPrjFolderItemAsync(PrjRc.IsnPrj, isnPrjExec, isnPrjVisaSign, isnProcessTaskCompetitor, isnCabinet, folderKind, cancellationToken);
        }

        public async Task ProcessTaskDeletePrjFolderItemAsync(long? isnPrjExec, long? isnPrjVisaSign, long? isnProcessTaskCompetitor, CancellationToken cancellationToken = default)
        {
            await MutationHelper.Value.DeletePrjFolderItemAsync(PrjRc.IsnPrj, isnPrjExec, isnPrjVisaSign, isnProcessTaskCompetitor, cancellationToken);
        }

        protected async Task RegisterProcessEventAsync(IProcessTask processTask, CancellationToken cancellationToken = default)
        {
            // Single throws unless exactly one base entry exists; the method returns early when
            // the task status did not change.
            if (!Entries.Single(p => p.IsBase).AnyFieldsChanged(ProcessTaskFieldNames.IsnTaskStatus))
            {
                return;
            }

            var statuses = await Cache.GetOrCreateTableAsync<IProcessTaskStatusCl>(cancellationToken);
            // A status counts as final when a classifier row with the task's status id has IsFinal
            // equal to 1.
            if (statuses.Where(p => p.IsnLclassif == processTask.IsnTaskStatus && p.IsFinal == 1).Any())
            {
                await DataContextHelper.BpmFunctions.RegisterProcessEventAsync(processTask, cancellationToken);
            }
        }

        protected void SetInstanceComponentParamExec(IProcessTask processTask)
        {
            var entry = DataContext.Entry(processTask);
            // This applies only to modified tasks whose executor changed to null; added tasks keep
            // their value.
            if (entry.State == EntityState.Modified && entry.AnyFieldsChanged(ProcessTaskFieldNames.IsnExec))
            {
                if (processTask.IsnExec == null)
                {
                    processTask.IsnInstanceComponentParamExec = null;
                }
            }
        }

        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Later steps read the task from this field, so this step must run before them.
            ProcessTask = (IProcessTask)entityEntry.Entity;
            return Task.CompletedTask;
        }

        /// <summary>
        /// For IPrjRc the parent id comes from "IsnPrj", and 7 becomes the task's KindObj.
        /// </summary>
        public static readonly Dictionary<Type, (string, long)> ProcessTaskKeys = new Dictionary<Type, (string, long)>
        {
            {typeof(IPrjRc),("IsnPrj",7L) },
        };
    }
}
