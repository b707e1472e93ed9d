/*
 * Stops a mutation that refers to entities which do not exist, before the rest of the pipeline
 * runs. Deleting one of four link types is tolerated, so removing such a record that is already
 * missing passes. Any other missing entity raises ENTITY_NOT_FOUND with the localized name of its
 * type.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    /// <summary>
    /// Мидлварь для проверки удалённых Mutation-ом сущностей.
    /// </summary>
    public class NotExistsEntityWare : IMiddleware<MutationContext>
    {
        public NotExistsEntityWare()
        { }

        public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
        {
            var notExistedEntities = context.GetNotExistedEntities();
            foreach (var actionMutationNode in notExistedEntities)
            {
                // Only a Delete of IPrjExec, IPrjRefRubric, IPrjRefSend or IRefLink is skipped;
                // any other action on these types still fails.
                if (actionMutationNode.ActionType == MutationActionType.Delete &&
                    (actionMutationNode.EntityData.EntityType == typeof(IPrjExec)
                     || actionMutationNode.EntityData.EntityType == typeof(IPrjRefRubric)
                     || actionMutationNode.EntityData.EntityType == typeof(IPrjRefSend)
                     || actionMutationNode.EntityData.EntityType == typeof(IRefLink)))
                {
                    continue;
                }
                
                var localizedEntity = ResourceHelper<ResourceManagerWrapperDelo>.GetResourceName(actionMutationNode.EntityData.EntityType, null);
                // The first node that is not skipped throws, so the error names just that one
                // entity type.
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("ENTITY_NOT_FOUND", localizedEntity);
            }

            await next(context);
        }
    }
}
