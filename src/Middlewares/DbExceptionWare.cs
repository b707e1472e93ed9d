/*
 * Wraps the rest of the mutation pipeline and, on any exception, substitutes the storage domain
 * exception produced by AsDeloStorageException, rethrowing the original when that gives nothing
 * different.
 */
using Briraria.Delo.Platform.Storage.Exceptions;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage.Middleware;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    /// <summary>
    /// Мидлварь обработки исключения при обращении к БД
    /// </summary>
    internal class DbExceptionWare : IMiddleware<MutationContext>
    {
        public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
        {
            try
            {
                await next.Invoke(context);
            }
            catch (System.Exception ex)
            {
                var domainEx = ex.AsDeloStorageException();
                if (domainEx != null && domainEx != ex)
                {
                    throw domainEx;
                }

                // A bare throw keeps the original stack trace when conversion returns null or the
                // same instance.
                throw;
            }
        }
    }
}
