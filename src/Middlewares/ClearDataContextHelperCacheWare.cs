/*
 * Marked obsolete in favour of ClearLocalCacheWare: it reuses that middleware's static cleanup of
 * back-references before the pipeline runs, then clears the data context helper's cache once the
 * pipeline returns.
 */
using System;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    [Obsolete("Используйте ClearLocalCacheWare")]
    public class ClearDataContextHelperCacheWare : IMiddleware<MutationContext>
    {
        private readonly DataContextHelperService _dataContextHelper;

        public ClearDataContextHelperCacheWare(DataContextHelperService dataContextHelper)
        {
            _dataContextHelper = dataContextHelper;
        }

        public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
        {
            ClearLocalCacheWare.ClearPolymorphicCollectionsIfDeleted(context);

            await next.Invoke(context);
            
            // The cache is cleared only when next completes normally; a downstream exception skips
            // this line.
            _dataContextHelper.ClearCache();
        }
    }
}
