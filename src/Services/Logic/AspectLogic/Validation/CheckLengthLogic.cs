/*
 * Rejects added or updated entities whose column values exceed the lengths in the cached database
 * model, throwing a business error that names the entity, the property, the allowed length and the
 * actual length.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Platform.AppCache;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic.Validation;

public class CheckLengthLogic : MutationLogicAspectBase
{
    private readonly DbModelCachingService<Model.IDataContext> _dbModelCachingService;

    public CheckLengthLogic(DbModelCachingService<Model.IDataContext> dbModelCachingService)
    {
        _dbModelCachingService = dbModelCachingService;
    }

    public override bool ApplyReverse => false;

    public override async Task ApplyLogicAsync(EntityEntry entityEntry, MutationContext context)
    {
        // The model is fetched before the state check, so it is fetched even for entries that are
        // then skipped.
        var dbModel = await _dbModelCachingService.GetOrAddAsync(context.CancellationToken);
        var entity = (IKeyedEntity)entityEntry.Entity;
        // Only added or modified entries are checked; other states return without validation.
        if (!entityEntry.State.IsAddOrUpdate()) return;
        
        var columnsCheckResult = dbModel.ValidateColumnsLength(entity);
        // A null result means every column fits. Otherwise the tuple carries the property name,
        // allowed length and actual length.
        if (columnsCheckResult != null)
        {
            // The arguments for "OTHER_78" are passed in this order: allowed length, property
            // resource, entity resource, actual length.
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("OTHER_78", columnsCheckResult.Value.length, ResourceHelperReflection.GetResource(entity, columnsCheckResult.Value.propName), ResourceHelperReflection.GetResource(entity), columnsCheckResult.Value.realLength);
        }
    }
}
