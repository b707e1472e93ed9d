/*
 * Answers asynchronously whether an entry needs logic processing under a MutationContext; unlike
 * the other hooks, it takes no cancellation token.
 */
using System.Threading.Tasks;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic
{
    public interface IUnchangedEntitiesForLogicProcessor 
    {
       Task<bool> NeedLogicProcessingAsync(EntityEntry entry, MutationContext context);
    }

}
