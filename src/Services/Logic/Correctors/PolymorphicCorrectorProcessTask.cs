/*
 * Sets the polymorphic owner fields of the process tasks held in a parent entity's "ProcessTasks"
 * collection, for parents whose main interface appears in
 * ProcessTaskMutationLogic.ProcessTaskKeys. That map gives the parent's key property and a kind
 * value, so an IPrjRc parent yields property "IsnPrj" and kind 7. FixPolymorphicKindAsync writes
 * kind, parent id and owner onto the tasks. FixPolymorphicKeyAsync fills in parent ids that were
 * still missing. Both methods do their work synchronously and return a completed task.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.Correctors
{
    public class PolymorphicCorrectorProcessTask : IPolymorphicCorrector
    {
        public Task FixPolymorphicKindAsync(EntityEntry entry, DataContextHelperService dataContextHelper, CancellationToken cancellationToken = default)
        {
            // Leaves alone any entry whose state is neither add/update nor Unchanged, and any
            // parent type that has no entry in the key map.
            if (!entry.State.IsAddOrUpdate() && entry.State != EntityState.Unchanged ||
                !ProcessTaskMutationLogic.ProcessTaskKeys.ContainsKey((entry.Entity!).GetDataContextMainInterface()))
            {
                return Task.CompletedTask;
            }

            var parentEntity = (IKeyedEntity)entry.Entity!;
            var mainInterface = parentEntity!.GetDataContextMainInterface();
            var (key, value) = ProcessTaskMutationLogic.ProcessTaskKeys[mainInterface];

            // A parent whose key is still null gives 0, so IsnObj is not touched here; for
            // example, an IPrjRc with IsnPrj 42 gives parentId 42.
            var parentId = (long?)parentEntity[key] ?? 0;

            var entities = (IEnumerable<IProcessTask>)parentEntity["ProcessTasks"]!;
            foreach (var task in entities)
            {
                // Tasks of an unchanged parent are still stamped when the task itself has a
                // pending change.
                if (entry.State.HasAnyChange() ||
                    dataContextHelper.DataContext.Entry(task).State.HasAnyChange())
                {
                    task.KindObj = value;
                    if (parentId > 0)
                    {
                        task.IsnObj = parentId;
                    }

                    task.Owner = parentEntity;
                }
            }

            return Task.CompletedTask;
        }

        public Task FixPolymorphicKeyAsync(EntityEntry? entry, CancellationToken cancellationToken = default)
        {
            if (entry == null)
            {
                return Task.CompletedTask;
            }

            if (!entry.State.IsAddOrUpdate())
            {
                return Task.CompletedTask;
            }

            var parentEntity = (IKeyedEntity)entry.Entity!;
            var mainInterface = parentEntity!.GetDataContextMainInterface();

            if (!ProcessTaskMutationLogic.ProcessTaskKeys.TryGetValue(mainInterface, out var keyValue))
            {
                return Task.CompletedTask;
            }

            var tasks = (IEnumerable<IProcessTask>)parentEntity["ProcessTasks"]!;
            if (tasks.NullableAny())
            {
                foreach (var task in tasks)
                {
                    // Only tasks without a positive IsnObj take the parent's key value; ids
                    // already set are kept.
                    if (task.IsnObj != null && task.IsnObj > 0)
                    {
                        continue;
                    }

                    task.IsnObj = (long?)parentEntity[keyValue.Item1]!;
                }
            }

            return Task.CompletedTask;
        }
    }
}
