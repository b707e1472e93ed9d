/*
 * Deletes classifier records through a database routine instead of the context's own delete. For a
 * Deleted entry it first runs any registered AdditionalCheckDelete hook. Then, when the type's
 * validation settings set CheckDeleted, it calls DeleteClassifAsync with the upper-cased table
 * name and the record's key. A result code containing "del_pfysic" or "del_logic" means the
 * database has already carried out the removal, so the entry is detached. Any other code raises
 * CLASSIF_DELETE_EXCEPTION with the returned message.
 */
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.AppCache;
using Briraria.Platform.AppCache.Model;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using System.Threading.Tasks;
using System.Threading;
using Briraria.Delo.Platform.Storage.Helpers;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic
{
    /// <summary>
    /// Класс-логика для безопасного удаления классификаторов
    /// </summary>
    public class ClassifDeleteLogic : MutationLogicAspectBase
    {
        private readonly DbModelCachingService<IDataContext> _dbModelCachingService;
        private readonly DataContextHelperService _dataContextHelper;
        private readonly AspectLogicTypesMap _aspectLogicTypesMap;


        public ClassifDeleteLogic(
            DbModelCachingService<IDataContext> dbModelCachingService,
            DataContextHelperService dataContextHelper,
            AspectLogicTypesMap aspectLogicTypesMap)
        {
            _dbModelCachingService = dbModelCachingService;
            _dataContextHelper = dataContextHelper;
            _aspectLogicTypesMap = aspectLogicTypesMap;
        }


        /// <inheritdoc/>
        public override bool ApplyReverse => false;


        /// <inheritdoc/>
        public override async Task ApplyLogicAsync(EntityEntry entityEntry, MutationContext context)
        {
            if (entityEntry.State == EntityState.Deleted)
            {
                var cancellationToken = context.CancellationToken;
                var dbModel = await _dbModelCachingService.GetOrAddAsync(cancellationToken);

                var classifEntity = (IKeyedEntity)entityEntry.Entity;
                var mainInterface = classifEntity.GetDataContextMainInterface();
                var classifValidation = _aspectLogicTypesMap.ValidationSupportedTypes[mainInterface!];

                // Если есть дополнительные проверки, то выполняем их.
                if (_aspectLogicTypesMap.ValidationAdditionalCheckSupportedTypes.TryGetValue(mainInterface!, out var validationAdditionalCheck))
                {
                    // The hook receives the entry itself; ?. skips the call when no delegate is
                    // set.
                    validationAdditionalCheck.AdditionalCheckDelete?.Invoke(entityEntry);
                }

                // Проверяем классификаторы только тех таблиц, которые сконфигурированы.
                if (classifValidation.CheckDeleted)
                {
                    var (code, message) = await _dataContextHelper.DeleteClassifAsync(
                        tableName: dbModel.GetTableDbNameByInterface(mainInterface!).ToUpper(),
                        entityId: classifEntity[classifValidation.IsnLclassif]!.ToString()!,
                        outGrid: "ISN,SD,MSG",
                        cancellationToken: cancellationToken);

                    // The match ignores case because of ToLower, and the marker may appear
                    // anywhere in the code.
                    if (code.ToLower().IndexOf("del_pfysic") != -1 ||
                        code.ToLower().IndexOf("del_logic") != -1)
                    {
                        entityEntry.State = EntityState.Detached; // прервать удаление классификатора средствами контекста (удаление уже выполнено в БД)
                    }
                    else
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_DELETE_EXCEPTION", message);
                    }
                }
            }
        }
    }
}
