/*
 * After the rest of the mutation pipeline has run, removes whatever the blob API cleaner and the
 * search request path cleaner recorded as added, passing the mutation's cancellation token to
 * both.
 */
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Blob;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    /// <summary>
    /// Мидллварь для очистки кэша блоб-api
    /// </summary>
    public class BlobApiCleanerWare : IMiddleware<MutationContext>
    {
        private readonly BlobApiCleaner _blobApiCleaner;
        private readonly SrchRequestPathCleanerService _srchPathCleaner;

        public BlobApiCleanerWare(BlobApiCleaner blobApiCleaner, SrchRequestPathCleanerService srchPathCleaner)
        {
            _blobApiCleaner = blobApiCleaner;
            _srchPathCleaner = srchPathCleaner;
        }

        public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
        {
            // Вызов следующего мидлваря
            await next.Invoke(context);

            // Both removals run only when next completes; if a later middleware throws, the
            // exception propagates and neither cleaner is called.
            await _blobApiCleaner.RemoveAddedAsync(context.CancellationToken);
            await _srchPathCleaner.RemoveAdded(context.CancellationToken);
        }
    }
}
