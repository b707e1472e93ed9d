/*
 * Queues changed entities for the search index. Before the rest of the mutation pipeline runs,
 * added and modified entries whose main interface the push service supports are grouped by that
 * interface. Afterwards their keys are collected and sent to the push service on a background
 * task, one call per type. A failure there is logged at information level and does not reach the
 * mutation's caller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Platform.Middleware;
using Briraria.Platform.Search.Indexer.Services.Components;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.Logging;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    /// <summary>
    /// Мидлварь поддержки поискового индекса.
    /// </summary>
    public class SearchIndexerMutationWare : IMiddleware<MutationContext>
    {
        private readonly IPushObjectToIndexService _pushObjectToIndexService;
        private readonly ILogger _logger;

        /// <summary>
        /// Holds entity objects rather than keys, grouped by main interface, so that the keys are
        /// read only in TryToPush.
        /// </summary>
        private readonly Dictionary<System.Type, List<IKeyedEntity>> _objectsToPush = new Dictionary<System.Type, List<IKeyedEntity>>();

        public SearchIndexerMutationWare(IPushObjectToIndexService pushObjectToIndexService, ILogger<SearchIndexerMutationWare> logger)
        {
            _pushObjectToIndexService = pushObjectToIndexService;
            _logger = logger;
        }

        public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
        {
            // The entities are gathered before the next step, while added and modified states are
            // still visible; their keys are read after it, when the logic has given the new ones.
            var entriesToPush = context.Db.ChangeTracker.Entries().Where(e => e.State.IsAddOrUpdate());
            foreach (var entry in entriesToPush)
            {
                var entity = (IKeyedEntity) entry.Entity;
                var type = entity.GetMainInterface();

                // Support is checked once per entry, so a type with several changed entities is
                // queried once for each of them.
                if (await _pushObjectToIndexService.IsSupportedTypeAsync(type, context.CancellationToken))
                {
                    if (_objectsToPush.TryGetValue(type, out var objs))
                    {
                        objs.Add(entity);
                    }
                    else
                    {
                        _objectsToPush.Add(type, new List<IKeyedEntity> {entity});
                    }
                }
            }
            
            await next(context);
            
            TryToPush(context);
        }

        private void TryToPush(MutationContext context)
        {
            // The keys are copied into a new dictionary on the calling thread before the task
            // starts, so the background work touches neither the entities nor the field.
            var keysToPush = _objectsToPush.ToDictionary(p => p.Key, p => p.Value.Select(e => e.KeyValues).ToList());
            // The task is not awaited: InvokeAsync returns before the push finishes, and the push
            // still gets the mutation's cancellation token.
            Task.Run(
                async () =>
                {
                    try
                    {
                        foreach (var typeObjsPair in keysToPush)
                        {
                            await _pushObjectToIndexService.TryPushAsync(
                                typeObjsPair.Key, 
                                typeObjsPair.Value, 
                                context.CancellationToken);
                        }
                    }
                    catch (System.Exception e)
                    {
                        _logger.LogInformation(
                            e,
                            "Ошибка при вызове pushObjectToIndexService.TryPushAsync");
                    }
                });
        }
    }
}
