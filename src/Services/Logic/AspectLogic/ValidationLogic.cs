/*
 * Validates and fills in defaults on a tracked entity while a mutation is saved, as one aspect
 * derived from MutationLogicAspectBase. ApplyLogicAsync looks up a per-type checker in
 * AspectLogicTypesMap by the entity's main interface. For added or modified entries it runs a
 * fixed sequence: parent presence, IsNode and Deleted rules against the parent, Protected and
 * extra flags, weight fields, a type-specific async check, required columns and uniqueness
 * queries. Afterwards, if the mutation context carries a CustomArgumentClassifJoin for this
 * entity's key, it asks the helper to join the record with each listed record. Rules checked
 * inline throw BusinessLogicException built by ErrorHelper with a message code.
 */
using Briraria.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using System;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Microsoft.EntityFrameworkCore;
using System.Collections.Frozen;
using Briraria.Platform.AppCache;
using Briraria.Platform.AppCache.Model;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic
{
    /// <summary>
    /// Keeps the injected data context, query helper, cached database model and type map for each
    /// call to ApplyLogicAsync.
    /// </summary>
    public class ValidationLogic : MutationLogicAspectBase
    {
        private readonly IDataContext _dataContext;

        private readonly DataContextHelperService _dataContextHelper;

        private readonly DbModelCachingService<IDataContext> _dbModelCachingService;

        private readonly AspectLogicTypesMap _aspectLogicTypesMap;
        public ValidationLogic(IDataContext dataContext,
            DataContextHelperService dataContextHelper,
            DbModelCachingService<IDataContext> dbModelCachingService,
            AspectLogicTypesMap aspectLogicTypesMap)
        {
            _dataContext = dataContext;
            _dataContextHelper = dataContextHelper;
            _dbModelCachingService = dbModelCachingService;
            _aspectLogicTypesMap = aspectLogicTypesMap;
        }

        public override bool ApplyReverse => false;

        /// <summary>
        /// Deleted entries skip all checks: if the checker's query finds no row whose key column
        /// (named by IsnLclassif) equals this entity's, the entry is set to Detached so no delete
        /// is issued for it. Every other branch either returns normally or throws on the first rule
        /// that fails.
        /// </summary>
        public override async Task ApplyLogicAsync(EntityEntry entityEntry, MutationContext context)
        {
            var cancellationToken = context.CancellationToken;
            // The database model is loaded on every call but is read only when building the table
            // name for a classifier join.
            var dbModel = await _dbModelCachingService.GetOrAddAsync(cancellationToken);

            var entity = (IKeyedEntity)entityEntry.Entity;
            var entityType = entity.GetDataContextMainInterface();
            // The map is indexed directly, so the entity's main interface is expected to be
            // registered for validation. Every later step reads its flags and column lists from
            // this checker.
            var checker = _aspectLogicTypesMap.ValidationSupportedTypes[entityType];

            var department = entity as IDepartment;
            // True only for an IDepartment with IsnContact or Contact set. When true, the parent
            // check, the parent IsNode rule and the additional flags are skipped, and a missing
            // IsNode is defaulted to 1.
            var isnContactIsSet = department != null && (department.IsnContact != null || department.Contact != null);

            // Inside this branch the first rule applies only to types with a parent getter and no
            // contact. An added entity needs IsnHighNode or ParentNode, and a modified one needs
            // IsnHighNode, otherwise PARENT_DUE_NULL is thrown.
            if (entityEntry.State.IsAddOrUpdate())
            {
                // Проверка ParentNode
                if (!isnContactIsSet && _aspectLogicTypesMap.ClassifGetParentMap.ContainsKey(entityType) && 
                    ((entityEntry.State == EntityState.Added && entity["IsnHighNode"] == null && entity["ParentNode"] == null) ||
                    (entityEntry.State == EntityState.Modified && entity["IsnHighNode"] == null)))
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("PARENT_DUE_NULL");

                if (checker.CheckIsNode)
                {
                    // IsNode is fixed at insert: added rows must supply it, and modified rows must
                    // keep the original value.
                    if (entityEntry.State == EntityState.Added)
                    {
                        if (isnContactIsSet && entity["IsNode"] == null)
                        {
                            entity["IsNode"] = 1L;
                        }
                        ValidationHelper.ValidateValueRequired(entity["IsNode"],
                            () => ResourceHelperReflection.GetResource(entity, "IsNode"),
                            () => ResourceHelperReflection.GetResource(entity));

                        // Boolean columns are limited to two values by their type, so only long
                        // columns get the explicit 0/1 range check; a value of 2 fails here.
                        if (!checker.ColumnsIsBool)
                        {
                            ValidationHelper.ValidateValueEnum((long)entity["IsNode"],
                                () => ResourceHelperReflection.GetResource(entity, "IsNode"),
                                () => ResourceHelperReflection.GetResource(entity),
                                0L,
                                1L);
                        }

                        // A new entity is rejected when its parent's IsNode is true (boolean
                        // columns) or 1 (long columns). For example, a parent with IsNode = 1
                        // makes any child insert throw CLASSIF_IS_NODE_INVALID_PARENT.
                        if (_aspectLogicTypesMap.ClassifGetParentMap.TryGetValue(entityType, out var getParentFunc))
                        {
                            var parentEntity = await getParentFunc(_dataContextHelper, entity, cancellationToken);

                            if (!isnContactIsSet)
                            {
                                if (checker.ColumnsIsBool)
                                {
                                    if ((bool)parentEntity["IsNode"])
                                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_IS_NODE_INVALID_PARENT");
                                }
                                else if ((long)parentEntity["IsNode"] == 1L)
                                {
                                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_IS_NODE_INVALID_PARENT");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Comparing against the entry's original value means any edit to IsNode on
                        // an existing row is refused.
                        ValidationHelper.ValidateValueNotChanged(entityEntry,
                            "IsNode",
                            () => ResourceHelperReflection.GetResource(entity, "IsNode"),
                            () => ResourceHelperReflection.GetResource(entity));
                    }
                }

                // Deleted is defaulted to false or 0 on insert but must already be present on
                // update.
                if (checker.CheckDeleted)
                {
                    if (entityEntry.State == EntityState.Added)
                    {
                        if (entity["Deleted"] == null)
                            if (checker.ColumnsIsBool)
                                entity["Deleted"] = false;
                            else
                                entity["Deleted"] = 0L;
                    }
                    else
                    {
                        ValidationHelper.ValidateValueRequired(entity["Deleted"],
                            () => ResourceHelperReflection.GetResource(entity, "Deleted"),
                            () => ResourceHelperReflection.GetResource(entity));
                    }

                    // This runs after the default above, so an added row always has a value to
                    // unbox here.
                    if (!checker.ColumnsIsBool)
                    {
                        ValidationHelper.ValidateValueEnum((long)entity["Deleted"],
                            () => ResourceHelperReflection.GetResource(entity, "Deleted"),
                            () => ResourceHelperReflection.GetResource(entity),
                            0L,
                            1L);
                    }

                    // The parent is fetched again here, independently of the IsNode branch. The
                    // rule blocks restoring a child under a deleted parent: a modified entry whose
                    // Deleted changed to false/0 throws CLASSIF_UPDATE_PARENT_DELETED when the
                    // parent is deleted and its IsnNode is not 0.
                    if (_aspectLogicTypesMap.ClassifGetParentMap.TryGetValue(entityType, out var getParentFunc))
                    {
                        var parentEntity = await getParentFunc(_dataContextHelper, entity, cancellationToken);

                        if (checker.ColumnsIsBool)
                        {
                            // A null parent IsnNode also satisfies the != 0L test. For example,
                            // with parent Deleted = true and IsnNode = null, changing the child's
                            // Deleted from true to false throws.
                            if (parentEntity != null && entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged("Deleted") &&
                                (bool?)parentEntity["Deleted"] == true && (long?)parentEntity["IsnNode"] != 0L &&
                                (bool?)entity["Deleted"] == false)

                                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_UPDATE_PARENT_DELETED");
                        }
                        else if (parentEntity != null && entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged("Deleted") &&
                            (long?)parentEntity["Deleted"] == 1L && (long?)parentEntity["IsnNode"] != 0L &&
                            (long?)entity["Deleted"] == 0L)
                        {
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_UPDATE_PARENT_DELETED");
                        }
                    }
                }

                // Unlike Deleted, a null Protected is filled with the default on updates as well
                // as on inserts, then range-checked for long columns.
                if (checker.CheckProtected && entityEntry.State.IsAddOrUpdate())
                {
                    if (entity["Protected"] == null)
                        if (checker.ColumnsIsBool)
                            entity["Protected"] = false;
                        else
                            entity["Protected"] = 0L;

                    if (!checker.ColumnsIsBool)
                    {
                        ValidationHelper.ValidateValueEnum((long)entity["Protected"],
                            () => ResourceHelperReflection.GetResource(entity, "Protected"),
                            () => ResourceHelperReflection.GetResource(entity),
                            0L,
                            1L);
                    }
                }

                // Extra flags follow the same pattern as Deleted: defaulted and range-checked on
                // insert, required and range-checked on update. They are skipped entirely for a
                // department with a contact.
                if (!isnContactIsSet && checker.AdditionalFlagsForCheck != null && checker.AdditionalFlagsForCheck.Any())
                {
                    if (entityEntry.State == EntityState.Added)
                    {
                        foreach (var flag in checker.AdditionalFlagsForCheck)
                        {
                            if (entity[flag] == null)
                                if (checker.ColumnsIsBool)
                                    entity[flag] = false;
                                else
                                    entity[flag] = 0L;

                            if (!checker.ColumnsIsBool)
                            {
                                ValidationHelper.ValidateValueEnum((long)entity[flag],
                                    () => ResourceHelperReflection.GetResource(entity, flag),
                                    () => ResourceHelperReflection.GetResource(entity),
                                    0L,
                                    1L);
                            }
                        }
                    }
                    else
                    {
                        foreach (var flag in checker.AdditionalFlagsForCheck)
                        {
                            ValidationHelper.ValidateValueRequired(entity[flag],
                                () => ResourceHelperReflection.GetResource(entity, flag),
                                () => ResourceHelperReflection.GetResource(entity));

                            if (!checker.ColumnsIsBool)
                            {
                                ValidationHelper.ValidateValueEnum((long)entity[flag],
                                    () => ResourceHelperReflection.GetResource(entity, flag),
                                    () => ResourceHelperReflection.GetResource(entity),
                                    0L,
                                    1L);
                            }
                        }
                    }
                }

                // Only weight fields changed in this update are checked. Changing a weight from 3
                // to 0 or to null throws WEIGHT_UPDATE_NULL, while an untouched field that is
                // already 0 passes.
                if (entityEntry.State == EntityState.Modified && _aspectLogicTypesMap.WeightSupportedTypes.TryGetValue(entityType, out var weightParams))
                {
                    foreach (var param in weightParams)
                    {
                        if (entityEntry.AnyFieldsChanged(param.WeightFieldName))
                        {
                            // A non-null, non-zero new weight is accepted; the loop moves on to
                            // the next weight field.
                            if ((entity[param.WeightFieldName] != null) && ((long?)entity[param.WeightFieldName] != 0L))
                                continue;
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("WEIGHT_UPDATE_NULL");
                        }
                    }
                }

                // The type-specific check gets the context, data context and helper, so it can run
                // its own queries. It sees the flag defaults applied above, and it runs before the
                // required and uniqueness checks.
                if (_aspectLogicTypesMap.ValidationAdditionalCheckSupportedTypes.TryGetValue(entityType, out var check))
                {
                    if (check.AdditionalCheckAsync != null)
                        await check.AdditionalCheckAsync(entityEntry, context, _dataContext, _dataContextHelper, cancellationToken);
                }

                // Columns listed as required are checked after every default and the type-specific
                // check, so values set by those steps count.
                if (checker.ColumnsRequired != null)
                {
                    foreach (var column in checker.ColumnsRequired)
                    {
                        ValidationHelper.ValidateValueRequired(entity[column],
                            () => ResourceHelperReflection.GetResource(entity, column),
                            () => ResourceHelperReflection.GetResource(entity));
                    }
                }

                // Each column costs one query against the checker's query. The first duplicate
                // found throws COLUMN_HAS_DOUBLE_VALUE with the value, the column's resource and
                // the entity's resource.
                if (checker.ColumnsCheckUniq != null)
                {
                    foreach (var column in checker.ColumnsCheckUniq)
                    {
                        if (await _dataContextHelper.EntityHasDoubleValueAsync(entityEntry, checker.Query(_dataContext), cancellationToken, column))
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("COLUMN_HAS_DOUBLE_VALUE", entity[column], ResourceHelperReflection.GetResource(entity, column), ResourceHelperReflection.GetResource(entity));
                    }
                }

                // Same as above but compares ignoring case, so "Abc" clashes with an existing
                // "ABC"; the error code is shared.
                if (checker.ColumnsCheckUniqCaseInsensitive != null)
                {
                    foreach (var column in checker.ColumnsCheckUniqCaseInsensitive)
                    {
                        if (await _dataContextHelper.EntityHasDoubleValueCaseInsensitiveAsync(entityEntry, checker.Query(_dataContext), cancellationToken, column))
                            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("COLUMN_HAS_DOUBLE_VALUE", entity[column], ResourceHelperReflection.GetResource(entity, column), ResourceHelperReflection.GetResource(entity));
                    }
                }
            }
            else if (entityEntry.State == EntityState.Deleted && !await checker.Query(_dataContext)
                .Where(p => p[checker.IsnLclassif] == entity[checker.IsnLclassif]).AnyAsync(cancellationToken))
                entityEntry.State = EntityState.Detached;

            // The join runs only when the context argument names this entity's key and the entry
            // is Unchanged or Modified. Added entries, and deleted entries that were detached
            // above, never trigger it.
            if (context.TryGetValue(out CustomArgumentClassifJoin classifJoin) &&
                classifJoin.isnLclassif == (long?)entity[checker.IsnLclassif] &&
                (entityEntry.State == EntityState.Unchanged || entityEntry.State == EntityState.Modified) &&
                _aspectLogicTypesMap.ValidationClassifJoinSupportedTypes.TryGetValue(entityType, out var getEntityFunc))
            {
                // The table name is taken from the database model for the main interface and
                // upper-cased before it is passed to the join call.
                var classifName = dbModel.GetTableDbNameByInterface(entityType).ToUpper();
                // This lookup uses the main interface type, as the parent map is read elsewhere
                // with it. Due is passed only when this lookup succeeds; otherwise
                // both due values are null.
                var isDueExist = _aspectLogicTypesMap.ClassifGetParentMap.ContainsKey(entityType);
                string dueMain = isDueExist ? (string)entity["Due"] : null;

                var isnLclassifsForJoin = classifJoin.isnLclassifsForJoin;
                // Each listed record is joined into the main one in array order. The first failed
                // join throws, and joins already made earlier in this loop are not undone here.
                for (int i = 0; i < isnLclassifsForJoin.Length; i++)
                {
                    var secondIsnLclassif = isnLclassifsForJoin[i];
                    
                    // The second record is loaded only to read its Due, which goes to the join
                    // call together with the main record's Due.
                    var joinEntity = await getEntityFunc(_dataContextHelper, secondIsnLclassif, cancellationToken);

                    string dueSecond = isDueExist ? (string)joinEntity["Due"] : null;

                    var joinResult = await _dataContextHelper.JoinClassifAsync(classifName, classifJoin.isnLclassif,
                        secondIsnLclassif, dueMain, dueSecond, cancellationToken);

                    // Success is recognised by "join_ok" anywhere in the code, ignoring case, so
                    // "JOIN_OK" passes. Any other code throws CLASSIF_JOIN_ERROR carrying the
                    // returned message.
                    if (joinResult.messageCode.ToLower().IndexOf("join_ok") == -1)
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_JOIN_ERROR", joinResult.message);
                }
            }
        }
    }
}
