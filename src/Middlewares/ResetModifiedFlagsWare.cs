/*
 * Once the rest of the mutation pipeline has returned, calls ResetModifiedFlags on every entity in
 * the change tracker; each tracked entity must implement IKeyedEntity, or the cast throws.
 */
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    /// <summary>
    /// Мидлварь сброса в ModifiedFlags итемов.
    /// </summary>
    public class ResetModifiedFlagsWare : IMiddleware<MutationContext>
    {
        public ResetModifiedFlagsWare()
        { }
        public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
        {
            await next(context);

            foreach (var entry in context.Db.ChangeTracker.Entries())
            {
                ((IKeyedEntity) entry.Entity).ResetModifiedFlags();
            }
        }
    }
}
