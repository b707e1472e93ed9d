/*
 * Applies impersonation of the current user on the data context helper before passing the mutation
 * down the pipeline.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.Diagnostics;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    public class ImpersonateWare : IMiddleware<MutationContext>
    {
        private readonly DataContextHelperService _dataContextHelper;

        public ImpersonateWare(DataContextHelperService dataContextHelper)
        {
            _dataContextHelper = dataContextHelper;
        }

        public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
        {
            // The user id comes from the context's Delo data. Impersonation is awaited with the
            // context's cancellation token before next is called.
            await _dataContextHelper.PimpImpersonateAsync(context.GetDeloContext().User.UserId, context.CancellationToken);
            await next(context);
        }
    }
}
