/*
 * When an entity is deleted, marks its dependent child records as deleted too, using loader
 * functions registered for its main interface. The work runs in a separate mutation context with
 * rights checks turned off and a CustomArgumentDeleteChildLists argument. It happens inside a
 * scoped save whose callback resolves its own IDataContext.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic
{
    /// <summary>
    /// Класс-аспект для удаления всех дочерних (child) списков сущностей
    /// </summary>
    public class DeleteChildListsLogic : MutationLogicAspectBase
    {
        private readonly DataContextHelperService _dataContextHelper;
        private readonly AspectLogicTypesMap _aspectLogicTypesMap;


        public DeleteChildListsLogic(DataContextHelperService dataContextHelper, AspectLogicTypesMap aspectLogicTypesMap)
        {
            _dataContextHelper = dataContextHelper;
            _aspectLogicTypesMap = aspectLogicTypesMap;
        }

        /// <inheritdoc/>
        public override bool ApplyReverse => false;


        /// <inheritdoc/>
        public override async Task ApplyLogicAsync(EntityEntry entityEntry, MutationContext context)
        {
            if (entityEntry.State != EntityState.Deleted)
            {
                return;
            }

            var entity = (IKeyedEntity)entityEntry.Entity;
            var mainInterface = entity.GetDataContextMainInterface();

            // Types with no registered loaders are skipped.
            if (!_aspectLogicTypesMap.DeleteChildListsSupportedTypes.TryGetValue(mainInterface!, out var deleteChildListsFuncList))
            {
                return;
            }

            // делаем новый контекст
            var mutationContext = context.CreateMutationContext();
            // Because rights are not verified for these deletes, ClassifCheckDueLogic returns
            // early for them.
            mutationContext.SetVerifyRights(false);

            mutationContext.AddArgument(new CustomArgumentDeleteChildLists());

            await _dataContextHelper.SaveScopedChangesAsync(mutationContext, async (provider) =>
            {
                var db = provider.GetRequiredService<IDataContext>();

                foreach (var deleteChildList in deleteChildListsFuncList)
                {
                    // Each loader gets the scoped context and the parent and returns the children
                    // to remove.
                    var childNodesCollection = await deleteChildList(db, entity);
                    // The parent is made tracked in the scoped context before its children are
                    // marked deleted there.
                    db.EnsureTracked(entity);
                    foreach (var child in childNodesCollection)
                    {
                        db.SetDeletedState(child);
                    }
                }
            });
        }
    }
}
