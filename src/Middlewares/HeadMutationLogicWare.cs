/*
 * Splits one save of several tracked head entities into separate saves, one per head, each
 * covering the head and the children its registered rules return. Heads are the tracked entries
 * whose main interface appears in the head map, and they are saved in ascending order of their
 * rule's GetOrder value. Each save runs on a child mutation context in a scoped data context.
 * Afterwards the outer tracker is reset so that later heads and the rest of the pipeline do not
 * write those entities again. Saved entities are collected in one shared set.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    internal class HeadMutationLogicWare : IMiddleware<MutationContext>
    {
        private readonly MutationLogicHeadMap _mutationLogicHeadMap;
        private readonly DataContextHelperService _dataContextHelper;
        private readonly IDataContext _dataContext;

        public HeadMutationLogicWare(
            MutationLogicHeadMap mutationLogicHeadMap,
            DataContextHelperService dataContextHelper,
            IDataContext dataContext)
        {
            _mutationLogicHeadMap = mutationLogicHeadMap;
            _dataContextHelper = dataContextHelper;
            _dataContext = dataContext;
        }

        /// <summary>
        /// This middleware's own logic finishes before the rest of the pipeline runs, and the
        /// pipeline still runs when the split is skipped.
        /// </summary>
        public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
        {
            await InvokeAsync(context);
            await next(context);
        }

        /// <summary>
        /// Returns the head first, then every non-null item from each child-list function, then
        /// every non-null single child, in rule order. The head's main interface must be in the
        /// map, or the indexer throws KeyNotFoundException.
        /// </summary>
        private List<IKeyedEntity> GetLocalList(IKeyedEntity headEntity)
        {
            List<IKeyedEntity> localList = new List<IKeyedEntity> { headEntity };
            var mutationLogicHeadRules = _mutationLogicHeadMap.Entities[headEntity.GetMainInterface()];
            foreach (var childListFunc in mutationLogicHeadRules.ChildLists)
            {
                var childList = childListFunc(headEntity);
                foreach (var childEntity in childList)
                {
                    if (childEntity != null)
                    {
                        localList.Add(childEntity);
                    }
                }
            }
            foreach (var childEntityFunc in mutationLogicHeadRules.ChildEntities)
            {
                var childEntity = childEntityFunc(headEntity);
                if (childEntity != null)
                {
                    localList.Add(childEntity);
                }
            }

            return localList;
        }

        private async Task InvokeAsync(MutationContext context)
        {
            // Child contexts created below carry this argument, so a nested pass through this
            // middleware returns here instead of splitting again.
            if (context.ContainsKey<CustomArgumentPassFromHeadLogic>())
            {
                return;
            }

            Dictionary<EntityEntry, long> entries = new Dictionary<EntityEntry, long>();
            foreach (var x in context.Db.ChangeTracker.Entries())
            {
                // Each tracked entity is cast to IKeyedEntity, so a tracked object of any other
                // type makes the cast throw.
                if (_mutationLogicHeadMap.Entities.TryGetValue(((IKeyedEntity)x.Entity).GetMainInterface(), out var rule))
                {
                    entries.Add(x, rule.GetOrder((IKeyedEntity)x.Entity));
                }
            }

            // With no head or only one head there is nothing to split, so the save is left to the
            // rest of the pipeline.
            if (entries.Count <= 1)
            {
                return;
            }
             
            HashSet<IKeyedEntity> globalProcessedEntities = new HashSet<IKeyedEntity>();
            Dictionary<IKeyedEntity, Action<MutationContext>> additionalContextActions = new Dictionary<IKeyedEntity, Action<MutationContext>>();
            // Extra context actions are built for all heads before any save, while the outer
            // tracker still holds every original state.
            foreach (var entry in entries.OrderBy(p => p.Value))
            {
                IKeyedEntity headEntity = (IKeyedEntity)entry.Key.Entity;
                var rules = _mutationLogicHeadMap.Entities[headEntity.GetMainInterface()];
                if (rules.AdditionalContextAction != null)
                {
                    var action = rules.AdditionalContextAction(entry.Key, _dataContext);
                    if (action != null)
                    {
                        additionalContextActions.Add(headEntity, action);
                    }
                }
            }

            // OrderBy is stable, so equal orders keep tracker order. If heads are tracked with
            // orders 2 then 1, the second-tracked head is saved first.
            foreach (var headEntry in entries.OrderBy(p => p.Value))
            {
                IKeyedEntity headEntity = (IKeyedEntity)headEntry.Key.Entity;

                var localList = GetLocalList(headEntity);

                context.SetEntityState(headEntity);

                var localContext = MiddlewareHelper.CreateMutationContext(context);

                // The shared processed set travels with the child context, and SplitLogic marks
                // that context as one part of a split save.
                localContext.AddArgument(new CustomArgumentPassFromHeadLogic { ProcessedEntities = globalProcessedEntities, SplitLogic = true });

                if (additionalContextActions.TryGetValue(headEntity, out var customAction))
                {
                    customAction(localContext);
                }

                // The stored handles are replaced by only those whose entity belongs to this
                // head's group, so this save does not act on other heads' handles.
                var handles = localContext.GetHandles();
                if (handles.Any())
                {
                    localContext.UserData.Remove("Briraria.Platform:Handles");
                    foreach (var handle in handles)
                    {
                        if (localList.Contains(handle.Entity))
                        {
                            localContext.AddHandle(handle);
                        }
                    }
                }

                // Each local entity's state is copied from the outer tracker into the scope.
                // Modified entities are attached and get their changes copied; all others take the
                // outer state as is.
                await _dataContextHelper.SaveScopedChangesAsync(localContext, (provider) =>
                {
                    var dataContext = provider.GetRequiredService<IDataContext>();
                    foreach (var localEntity in localList)
                    {
                        var localScopedEntry = dataContext.Entry(localEntity);
                        var provideEntry = _dataContext.Entry(localEntity);
                        var provideState = provideEntry.State;
                        if (provideState == EntityState.Modified)
                        {
                            dataContext.EnsureTracked(localEntity);
                            localScopedEntry.ModifyEntryFromAnother(provideEntry);
                        }
                        else
                        {
                            localScopedEntry.State = provideState;
                        }

                        context.SetTemporaryColumn(localEntity, dataContext);
                    }

                    // Entities saved for earlier heads are forced to Unchanged in the scope, so a
                    // child shared between groups is written only once.
                    foreach (var entity in globalProcessedEntities)
                    {
                        dataContext.Entry(entity).State = EntityState.Unchanged;
                    }

                    return Task.CompletedTask;
                });

                // After the save the outer tracker drops pending work for this group: modified
                // entries are reset and deleted ones are detached.
                foreach (var localEntity in localList)
                {
                    var entry = _dataContext.Entry(localEntity);

                    var provideState = entry.State;
                    if (provideState == EntityState.Modified)
                    {
                        entry.ResetModifiedEntry();
                    }
                    else if (provideState == EntityState.Deleted)
                    {
                        _dataContext.Entry(localEntity).State = EntityState.Detached;
                    }
                }

                // The group is read again because the save and detaching can change what the child
                // functions return. Each entity then has its temporary column cleared, is forced
                // to Unchanged and is recorded as processed.
                localList = GetLocalList(headEntity);
                foreach (var localEntity in localList)
                {
                    context.ClearTemporaryColumn(localEntity, _dataContext);
                    var entry = _dataContext.Entry(localEntity);
                    if (entry.State != EntityState.Unchanged)
                    {
                        entry.State = EntityState.Unchanged;
                    }
                    globalProcessedEntities.Add(localEntity);
                }
            }
            // The outer context gets the argument without SplitLogic but with the full processed
            // set, so a later pass through this middleware with this context returns early.
            context.AddArgument(new CustomArgumentPassFromHeadLogic { ProcessedEntities = globalProcessedEntities });
        }
    }
}
