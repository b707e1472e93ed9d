/*
 * Enforces hierarchy rules for classifier records identified by a Due path, and defers copying the
 * Deleted flag down to descendants. ApplyLogicAsync runs for each changed entry. It checks the
 * user's technical right, rejects edits to IsnHighNode, copies Deleted onto children added
 * together with their parent, refuses to delete a node whose descendants are modified or added,
 * and queues Deleted changes on modified records. The queue is a list in context.UserData under
 * CascadeUpdateParmsKey. ApplyLogicReverseAsync reads that list, turns each item into a bulk SQL
 * update and then clears it, so it sees only what was queued before it runs.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Platform.AppCache;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;

/// <summary>
/// Класс-логика проверки прав и иерархии (Due) для классификаторов.
/// </summary>
public class ClassifCheckDueLogic : MutationLogicAspectBase
{
    private readonly IDataContext _dataContext;
    private readonly DbModelCachingService<IDataContext> _dbModelCachingService;
    private readonly DataContextHelperService _dataContextHelper;
    private readonly AspectLogicTypesMap _aspectLogicTypesMap;
    /// <summary>
    /// Key under which both passes share the list of pending cascades in context.UserData.
    /// </summary>
    private const string CascadeUpdateParmsKey = $"Briraria.Delo.{nameof(IDataContext)}.{nameof(ClassifCheckDueLogic)}.{nameof(CascadeUpdateParmsKey)}";


    public ClassifCheckDueLogic(
        IDataContext dataContext,
        DbModelCachingService<IDataContext> dbModelCachingService,
        DataContextHelperService dataContextHelper,
        AspectLogicTypesMap aspectLogicTypesMap)
    {
        _dataContext = dataContext;
        _dbModelCachingService = dbModelCachingService;
        _dataContextHelper = dataContextHelper;
        _aspectLogicTypesMap = aspectLogicTypesMap;
    }


    /// <inheritdoc/>
    public override bool ApplyReverse => true;


    /// <inheritdoc/>
    public override async Task ApplyLogicAsync(EntityEntry entityEntry, MutationContext context)
    {
        if (entityEntry.State.HasAnyChange())
        {
            // The list is created before the rights and department early returns below, so it
            // exists for ApplyLogicReverseAsync even when every entry returns early.
            if (!context.UserData.TryGetValue(CascadeUpdateParmsKey, out var value))
            {
                value = new List<CascadeUpdateParms>();
                context.UserData.Add(CascadeUpdateParmsKey, value);
            }

            var cascadeUpdate = (List<CascadeUpdateParms>)value;

            // Если проверка прав отключена, логика не выполняется.
            if (context.GetVerifyRights() is false)
            {
                return;
            }

            // Подразделение, связанное с контактом, не обрабатывается.
            if (entityEntry.Entity is IDepartment department && (department.IsnContact != null || department.Contact != null))
            {
                return;
            }

            var cancellationToken = context.CancellationToken;

            var userRightsHelper = _dataContextHelper.UserRightsHelper();

            var entity = (IKeyedEntity)entityEntry.Entity;
            var mainInterface = entity.GetDataContextMainInterface();
            var classifDueSupported = _aspectLogicTypesMap.ClassifDueSupportedTypes[mainInterface!];
            var name = entity.GetType().Name;

            // Проверяем право доступа на карточку ТОЛЬКО для сущностей, поддерживающих аспект валидации по обязательным полям.
            if (classifDueSupported.ConsiderUserGroup)
            {
                // The right is checked against the parent's Due when a parent resolver is
                // registered for the interface and returns a parent. Otherwise it is checked
                // against the record's own Due, which may be null.
                string? resultDue = (string?)entity["Due"];
                if (_aspectLogicTypesMap.ClassifGetParentMap.TryGetValue(mainInterface!, out var getParentFunc))
                {
                    var resultParent = await getParentFunc(_dataContextHelper, entity, cancellationToken);
                    if (resultParent != null)
                    {
                        resultDue = (string?)resultParent["Due"];
                    }
                }

                var noCardRights = !await userRightsHelper.HasTechRightForAsync(classifDueSupported.TechRight, resultDue, cancellationToken);
                if (noCardRights)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT_FOR", ResourceHelper<ResourceManagerWrapperDelo>.GetResource(name, null, "_name"));
                }
            }

            // The record's own Due is the prefix used to find descendants on delete and the prefix
            // queued for the Deleted cascade.
            var due = (string?)entity["Due"];

            // Any non-added entry with a changed IsnHighNode is rejected, so a node gets its
            // parent only when it is created.
            if (entityEntry.State != EntityState.Added && entityEntry.AnyFieldsChanged("IsnHighNode"))
            {
                // нельзя на обновление объекта записывать IsnHighNode
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("PARENT_DUE_CHANGE");
            }

            // Поле "Удален" может изменяться.
            if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged("Deleted"))
            {
                // Сохраняем изменение признака удаления для каскадного обновления дочерних элементов.
                cascadeUpdate.Add(new CascadeUpdateParms(mainInterface!, due!, (long)entity["Deleted"]!));
            }

            if (entityEntry.State == EntityState.Added)
            {
                var deleted = (long)entity["Deleted"]!;
                // Deleted = 1 is always pushed to added children, while Deleted = 0 is pushed only
                // when the mutation carries CustomArgumentCascadeUpdateDeleted. For example, a new
                // parent with Deleted 0 and no such argument leaves its added children's values as
                // they are.
                if ((deleted == 0 && context.ContainsKey<CustomArgumentCascadeUpdateDeleted>()) || deleted == 1)
                {
                    /* если для объекта проставляется удален (или не удален), то для добавляемых дочерних тоже */
                    var childNodes = (IEnumerable<IKeyedEntity>)entity["ChildNodes"]!;

                    foreach (var childNode in childNodes)
                    {
                        // Only children being added in the same save are changed here; children
                        // that already exist keep their value.
                        if (_dataContext.Entry(childNode).State == EntityState.Added)
                        {
                            childNode["Deleted"] = deleted;
                        }
                    }
                }
            }

            // При удалении проверяем дочерние элементы: измененные или добавленные дочерние не допускаются.
            if (entityEntry.State == EntityState.Deleted)
            {
                if (_aspectLogicTypesMap.ClassifDueSupportedTypes.ContainsKey(mainInterface!))
                {
                    // A blank Due gives no prefix to match, so the descendant checks are skipped.
                    if (!string.IsNullOrWhiteSpace(due))
                    {
                        var childNodes = (IEnumerable<IKeyedEntity>)entity["ChildNodes"]!;
                        // Besides ChildNodes, this collects tracked Modified or Deleted entries of
                        // the same runtime type whose Due starts at position 0 with the parent's
                        // Due, using ordinal comparison and excluding an equal Due. For a parent
                        // Due "A", an entry with "AB" is taken and one with "A" is not.
                        var childChangeNodes = context.Db.ChangeTracker.Entries()
                            .Where(p => (p.State == EntityState.Modified || p.State == EntityState.Deleted) && p.Entity.GetType() == entity.GetType())
                            .Select(p => (IKeyedEntity)p.Entity)
                            .Where(p => ((string?)p["Due"])! != due
                                        && ((string?)p["Due"])!.IndexOf(due!, StringComparison.Ordinal) == 0);
                        // Union yields each element only once, so a node found both in ChildNodes
                        // and in the change tracker is handled once.
                        using var enumerator = childNodes.Union(childChangeNodes).GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            var child = enumerator.Current;
                            var childEntityEntry = _dataContext.Entry(child);
                            // A descendant that is being modified or added stops the parent's
                            // deletion with PARENT_NOT_FOUND.
                            if (childEntityEntry.State is EntityState.Modified or EntityState.Added)
                            {
                                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("PARENT_NOT_FOUND");
                            }

                            // Every other descendant is detached, so the context no longer saves
                            // its own changes for it.
                            childEntityEntry.State = EntityState.Detached;
                        }
                    }
                }
            }
        }
    }


    /// <inheritdoc/>
    public override async Task ApplyLogicReverseAsync(MutationContext context)
    {
        // If the key is absent or holds another type, nothing runs.
        if (context.UserData.TryGetValue(CascadeUpdateParmsKey, out var value))
        {
            if (value is List<CascadeUpdateParms> cascadeUpdate)
            {
                if (cascadeUpdate.Any())
                {
                    var dbModel = (await _dbModelCachingService.GetOrAddAsync(context.CancellationToken));

                    // Также следует включить порядок обработки изменений на случай, если таковых несколько (т.е. для дочерних тоже нужно обновить и т.п.).
                    // Сначала выпоняем самых "маленьких" детей, чтобы уже они приняли актуальное значение Deleted.
                    // Дальше так же происходит рекурсивная операция по цепочке иерархии родителей.
                    foreach (var item in cascadeUpdate.OrderByDescending(p => p.Due.Length))
                    {
                        // The same rule as for added children applies: a value of 1 always
                        // cascades, and 0 cascades only with CustomArgumentCascadeUpdateDeleted.
                        if ((item.Deleted == 0 && context.ContainsKey<CustomArgumentCascadeUpdateDeleted>()) || item.Deleted == 1)
                        {
                            // The table name comes from the cached model's mapping of the main
                            // interface, lower-cased and prefixed.
                            var tableName = $"#@{dbModel.GetTableDbNameByInterface(item.MainInterface).ToLower()}";

                            // Sets deleted on every row whose due starts with the item's Due,
                            // including the item's own row. The three texts differ only in the
                            // concatenation operator: '+' as in SQL Server, '||' as in other SQL
                            // dialects.
                            await _dataContextHelper.ExecuteAsync(
                                $"update {tableName} set deleted = {item.Deleted} where due like {item.Due} + '%'",
                                $"update {tableName} set deleted = {item.Deleted} where due like {item.Due} || '%'",
                                $"update {tableName} set deleted = {item.Deleted} where due like {item.Due} || '%'",
                                context.CancellationToken);
                        }
                    }

                    // Clearing stops a later reverse pass on the same context from running these
                    // updates again.
                    cascadeUpdate.Clear();
                }
            }
        }
    }


    /// <summary>
    /// One pending cascade: the main interface that selects the table, the Due prefix to match and
    /// the Deleted value to write.
    /// </summary>
    private struct CascadeUpdateParms
    {
        public CascadeUpdateParms(Type mainInterface, string due, long deleted)
        {
            MainInterface = mainInterface;
            Due = due;
            Deleted = deleted;
        }


        public Type MainInterface { get; set; }
        public string Due { get; set; }
        public long Deleted { get; set; }
    }
}
