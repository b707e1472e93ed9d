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

        private readonly Dictionary<System.Type, List<object[]>> _objectsToPush = new Dictionary<System.Type, List<object[]>>();

        public SearchIndexerMutationWare(IPushObjectToIndexService pushObjectToIndexService, ILogger<SearchIndexerMutationWare> logger)
        {
            _pushObjectToIndexService = pushObjectToIndexService;
            _logger = logger;
        }

        public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
        {
            // Keys are gathered before the next step, while added and modified states are still
            // visible.
            var entriesToPush = context.Db.ChangeTracker.Entries().Where(e => e.State.IsAddOrUpdate());
            foreach (var entry in entriesToPush)
            {
                var entity = (IKeyedEntity) entry.Entity;
                var type = entity.GetMainInterface();

                // Keys are grouped by main interface so that each type is pushed in one call.
                if (await _pushObjectToIndexService.IsSupportedTypeAsync(type, context.CancellationToken))
                {
                    if (_objectsToPush.TryGetValue(type, out var objs))
                    {
                        objs.Add(entity.KeyValues);
                    }
                    else
                    {
                        _objectsToPush.Add(type, new List<object[]> {entity.KeyValues});
                    }
                }
            }
            
            await next(context);
            
            // The push is not awaited, so indexing never delays the mutation or makes it fail.
            TryToPush(context);
        }

        private void TryToPush(MutationContext context)
        {
            // It runs as fire-and-forget. Errors are logged at information level only, and the
            // context's cancellation token may already be cancelled when the push runs.
            Task.Run(
                async () =>
                {
                    try
                    {
                        foreach (var typeObjsPair in _objectsToPush)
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
