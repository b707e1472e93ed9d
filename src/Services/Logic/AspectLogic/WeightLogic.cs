using System.Linq.Expressions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Threading;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;

/// <summary>
/// логика назначения весов
/// </summary>
public class WeightLogic(
    IDataContext dataContext,
    DataContextHelperService dataContextHelper,
    AspectLogicTypesMap aspectLogicTypesMap) : MutationLogicAspectBase
{
    private readonly IDataContext _dataContext = dataContext;
    private readonly DataContextHelperService _dataContextHelper = dataContextHelper;
    private readonly AspectLogicTypesMap _aspectLogicTypesMap = aspectLogicTypesMap;

    private readonly List<Children10> _children10 = [];
    private readonly List<IKeyedEntity> _entitiesForCheckChildren10 = [];

    // словарь групп сущностей
    // ключ - id группы
    // значение: 
    //      имя поля веса, 
    //      корень группы, 
    //      выражение группировки (или код), 
    //      обработчик событий по окончании формирования расчета групп (или код)
    private Dictionary<int, EntityGroupInfo> _entityGroups = [];

    // список данных изменяемых сущностей, требующих пересчета весов
    // + список сущностей с сохраненными весами из базы
    // которые участвуют в пересчетах других весов не имея своих изменений (если по условиям группировки нужно добавить)
    private List<StoredWeightInfo> _weightsData = [];

    /// <summary>
    /// логика применяется при реверсе
    /// </summary>
    public override bool ApplyReverse => true;

    /// <summary>
    /// реверс логики выполняется первым
    /// </summary>
    public override bool ApplyReverseFirst => true;

    /// <summary>
    /// наполняет контекст необходимыми данными при мутации
    /// </summary>
    public override async Task ApplyLogicAsync(EntityEntry entityEntry, MutationContext context) => await PrepareDatasAsync(context, entityEntry);

    /// <summary>
    /// применяет логику после выполнения мутаций, без реверса
    /// </summary>
    public override Task ApplyLogicAfterStraightAsync(MutationContext context)
    {
        if (_weightsData.Count < 1)
            return Task.CompletedTask;

        //распределение данных по группам
        foreach (var g in _weightsData.GroupBy(p => p.GroupId).Select(p => p.ToList()))
        {
            // A group id always comes from GetGroupId in the same mutation, so this lookup only
            // fails if the two collections fall out of step.
            var groupOptions = _entityGroups[g[0].GroupId];
            //если группа собрана, реагируем с колбэком на события группы
            var groupData = new List<StoredWeightInfo>(g);
            // The callback may add, drop or reorder records of the group before recalculation.
            // Deleted records are then left out, so the records that remain close the gap they
            // leave.
            if (groupOptions.WhenGroupsFormed != null)
                groupData = groupOptions.WhenGroupsFormed(_dataContext, groupData);

            RecalcGroupWeights([.. groupData.Where(p => !p.Deleted)]);
        }

        foreach (var p in _weightsData.Where(p => p.ChangeWeightStraight))
            p.Entity[p.WeightFieldName] = p.Weight;

        return Task.CompletedTask;
    }

    /// <summary>
    /// применяет логику перед сохранением, для реверса
    /// </summary>
    public override async Task ApplyLogicReverseAsync(MutationContext context)
    {
        await ApplyWeightLogicReverseAsync(context.CancellationToken);
        await AdjustOrdernum10Async(context.CancellationToken);
    }

    /// <summary>
    /// корректирует числовое поле из определенной сущности 
    /// </summary>
    private async Task ApplyWeightLogicReverseAsync(CancellationToken cancellationToken = default)
    {
        // The reverse pass writes only stored records that were shifted by the recalculation.
        // Records changed by the mutation itself, or records set in the straight pass, were
        // already written to their entity.
        var changedEntities = _weightsData.Where(p => p.HasChanges && !p.WeightChanged && !p.ChangeWeightStraight).ToList();
        if (changedEntities.Count < 1)
        {
            ClearData();
            return;
        }

        foreach (var g in changedEntities.GroupBy(p => p.GroupId))
        {
            foreach (var dataEntity in g)
            {
                // Stored records may not be tracked by the context, and the context must track
                // them so the SaveChanges call below persists the new weight.
                _dataContext.EnsureTracked(dataEntity.Entity);
                dataEntity.Entity[dataEntity.WeightFieldName] = dataEntity.Weight;
            }
        }

        await _dataContext.SaveChangesAsync(cancellationToken);
        // Group and weight data are cleared after every reverse pass, even when nothing was saved,
        // so the next mutation starts with empty groups and group ids start again at 0.
        ClearData();
    }

    private async Task AdjustOrdernum10Async(CancellationToken cancellationToken = default)
    {
        if (_children10.Count == 0)
            return;

        foreach (var c in _children10)
        {
            // The cast gives null for an empty field, and null never equals 0 or 1, so records
            // with no weight fall into neither list.
            var weightListWith0 = c.WeightList.Where(p => (long?)p[c.WeightFieldName] == 0).ToArray();
            var weightListWith1 = c.WeightList.Where(p => (long?)p[c.WeightFieldName] == 1).ToArray();

            //если пришли записи с весом = 0, их нужно поместить в конец списка, а остальных сдвинуть
            if (weightListWith0.Length != 0)
            {
                //max нужен для проверки, найдены ли записи с весом != 0
                var max = c.WeightList.Select(p => (long?)p[c.WeightFieldName]).DefaultIfEmpty().Max();
                for (var i = 0; i < weightListWith0.Length; i++)
                {
                    var w = weightListWith0[i];
                    _dataContext.EnsureTracked(w);
                    w[c.WeightFieldName] = max + i + 1;
                }
            }

            //если в списке записей с весом = 1 записей больше 1 (для репетитора могут прийти 2 записи), то одну из них надо сделать 1, остальные - 2
            if (weightListWith1.Length == 1) continue;

            if (weightListWith1.Length == 0)
            {
                //если записей нет, то найдем первую с минимальным весом и присвоим ей значение
                var first = c.WeightList.OrderBy(p => p[c.WeightFieldName]).FirstOrDefault();
                if (first == null)
                    continue;

                _dataContext.EnsureTracked(first);
                first[c.WeightFieldName] = 1L;
            }
            else
            {
                //если записи есть, то первую оставляем 1, остальные делаем 2
                for (long i = 1; i < weightListWith1.Length; i++)
                {
                    var w = weightListWith1[i];
                    _dataContext.EnsureTracked(w);
                    w[c.WeightFieldName] = 2L;
                }
            }
        }

        await _dataContext.SaveChangesAsync(cancellationToken);
        _children10.Clear();
        _entitiesForCheckChildren10.Clear();
    }

    private void ClearData()
    {
        _weightsData = [];
        _entityGroups = [];
    }

    private void PrepareDataForChildren10(IEnumerable<IKeyedEntity> weights, WeightParamsRecord record, IKeyedEntity entity)
    {
        if (!record.Set0to1)
            return;

        // Each entity is collected once per mutation. The whole set it brings in is marked as
        // seen, so its siblings do not add the same list again.
        if (_entitiesForCheckChildren10.Contains(entity))
            return;

        var weightList = weights.ToList();
        weightList.Add(entity);
        _entitiesForCheckChildren10.AddRange(weightList);
        // Records already marked for deletion are left out, so they do not take the first position
        // away from the records that remain.
        var toSet = weightList.Where(p => _dataContext.Entry(p).State != EntityState.Deleted).ToList();
        _children10.Add(new Children10 { WeightFieldName = record.WeightFieldName, WeightList = toSet });
    }

    /// <summary>
    /// инициализирует словарь (._entityGroups), ключ = id группы (GroupId)
    /// логика по составам групп из параметра recordOptions.GroupingExpression (выражение или метод)
    /// исходные данные для расчетов из триггеров записываются в (._weightsData)
    /// </summary>
    private async Task PrepareDatasAsync(MutationContext context, EntityEntry entry)
    {
        var mainInterface = entry.Entity.GetDataContextMainInterface();
        if (mainInterface == null || !_aspectLogicTypesMap.WeightSupportedTypes.TryGetValue(mainInterface, out var weights))
            return;

        var entity = (IKeyedEntity)entry.Entity;
        foreach (var record in weights)
        {
            var extracted = await record.Extractor(_dataContextHelper, entry, context.CancellationToken);
            var excluded = record.ExcludeCondition2 != null && await record.ExcludeCondition2(_dataContextHelper, entry, context.CancellationToken);
            if (excluded)
                continue;

            //если сложная связь (1 к 1 до 1 к 0)
            PrepareDataForChildren10(extracted, record, entity);

            //если сущность изменена, но ее заполненный вес не менялся - данные не готовим
            if (entry.State == EntityState.Modified && !entry.AnyFieldsChanged(record.WeightFieldName) && entity[record.WeightFieldName] != null)
                continue;

            //если результат условия исключения положительный - данные не готовим
            if (record.ExcludeCondition?.Invoke(_dataContext, entry) == true)
                continue;

            //находим id группы (создаем, если нет)
            var (groupId, exists) = GetGroupId(entry.Entity, record);

            // Stored siblings are added only when the group is first made. Later entities that
            // join the group reuse them, so no record is added twice to the same group.
            if (!exists)
            {
                //если не существует - подготавливаем записи для других сущностей групп (по условиям группировки)
                //для сущностей, которые не меняются, но попадают в группы по условиям
                var weightsNoLongerChanged = extracted.Where(p => !_dataContext.Entry(p).State.HasAnyChange() || (_dataContext.Entry(p).State == EntityState.Modified && !_dataContext.Entry(p).AnyFieldsChanged(record.WeightFieldName)))
                    .ToList();

                if (weightsNoLongerChanged.Any())
                    _weightsData.AddRange(weightsNoLongerChanged
                        .Select(p => new StoredWeightInfo(p, false, _dataContext.Entry(p).State == EntityState.Modified, groupId, record.WeightFieldName, (long?)p[record.WeightFieldName], false, record.Set0to1)).ToList());
            }

            //подготавливаем запись для группы самой сущности
            _weightsData.Add(new StoredWeightInfo(entity, true,
                entry.State == EntityState.Added, groupId, record.WeightFieldName, (long?)entity[record.WeightFieldName], entry.State == EntityState.Deleted, record.Set0to1));
        }
    }

    private (int, bool) GetGroupId(object entity, WeightParamsRecord record)
    {
        // An entity joins an existing group when the weight field matches, the root has the
        // required parent type (or the same type when none is set), and the grouping expression
        // accepts the root and the entity. A null expression groups every entity that matches on
        // type.
        var existingGroup = _entityGroups.Where(p => p.Value.WeightName == record.WeightFieldName && p.Value.RootEntity != null)
            .FirstOrDefault(p => (record.ParentType is not null && p.Value.RootEntity.GetType().IsAssignableTo(record.ParentType) || record.ParentType is null && p.Value.RootEntity.GetType() == entity.GetType()) &&
                                 (p.Value.GroupingExpression == null || (p.Value?.GroupingExpression(p.Value.RootEntity, entity) ?? false)));

        if (existingGroup.Equals(default(KeyValuePair<int, EntityGroupInfo>)))
        {
            // Ids are taken from the dictionary size. This stays unique only because groups are
            // added and never removed until ClearData empties the whole dictionary.
            var newGroupId = _entityGroups.Count;
            var entityGroup = new EntityGroupInfo(record.WeightFieldName, entity, record.GroupingExpression, record.WhenGroupsFormed);
            _entityGroups.Add(newGroupId, entityGroup);

            return (newGroupId, false);
        }
        else
        {
            return (existingGroup.Key, true);
        }
    }

    /// <summary>
    /// пересчет весов в группе
    /// </summary>
    private static void RecalcGroupWeights(List<StoredWeightInfo> group)
    {
        if (group.Count < 1)
            return;

        foreach (var dataWeight in group)
        {
            // When a record type uses Set0to1, weight 0 is treated as 1 before sorting, so it
            // competes for the first position.
            if (dataWeight.Set0to1 && dataWeight.Weight == 0)
                dataWeight.Weight = 1;
        }

        if (group.Any(p => p.Weight.HasValue))
            group = group.OrderBy(p => p.Weight).ToList();

        else
        {
            //если веса не заполнены, по положению назначим вес
            var i = 0;
            // With no weights at all, only changed records are numbered 1, 2, 3 in their list
            // order, and the new value is written to the entity at once.
            foreach (var weightInfo in group.Where(p => p.WeightChanged))
            {
                weightInfo.Weight = ++i;
                weightInfo.Entity[weightInfo.WeightFieldName] = weightInfo.Weight;
            }
        }

        //защита от совпадающих весов, пересчитываем их
        var enteredEntities = group.Where(p => p.WeightChanged).ToList();
        //перебор начинается не с начала - если был добавлен тот же вес, как у первой записи
        //иначе был бы обработан подходящий вес, а числовой разрыв в уже существующих - нет
        for (var i = 1; i < enteredEntities.Count; i++)
        {
            var dataWeight = enteredEntities[i];
            // Only consecutive changed records are compared. A later one whose weight is not above
            // the previous one gets the previous weight + 1, so two new records asking for
            // position 2 become 2 and 3. Starting at index 1 leaves the first entered weight as it
            // came.
            if (!(dataWeight.Weight <= enteredEntities[i - 1].Weight))
                continue;

            dataWeight.Weight = enteredEntities[i - 1].Weight + 1;
            dataWeight.Entity[dataWeight.WeightFieldName] = dataWeight.Weight;
        }

        // Records are sorted by weight, and on a tie the changed record sorts first, so it wins
        // the position and the stored record with the same weight is shifted after it. Records
        // without a weight sort first here, and both loops below skip them until the end of the
        // method.
        group = [.. group.OrderBy(p => p.Weight).ThenByDescending(p => p.WeightChanged)];

        //перебор весовых записей, при условии что в группе была изменена хотя бы одна запись
        //вес всех записей, следующих за той, у которой изменился вес становится равным ее весу + 1
        //назначение весов не пересчитанным записям
        for (var elementNumber = 0; elementNumber < group.Count; elementNumber++)
        {
            //если не из текущей группы сущность
            if (!group[elementNumber].WeightChanged)
                continue;

            //если вес пустой
            if (!group[elementNumber].Weight.HasValue)
                continue;

            //расчет для записей, идущих до записи с измененным весом
            if (elementNumber > 0)
            {
                // Walks the changed record backwards while earlier records have an equal or higher
                // weight: each earlier record takes the changed weight and they swap, so the
                // changed record ends up first among equals. Example: weights [1, 3, 3*] with *
                // changed become [1, 3*, 3]; the loop after this one then pushes the trailing 3 to
                // 4.
                var i = elementNumber - 1;
                while (i >= 0 && group[i].Weight >= group[elementNumber].Weight)
                {
                    group[i].Weight = group[elementNumber].Weight;
                    (group[elementNumber], group[i]) = (group[i], group[elementNumber]);
                    elementNumber = i--;
                }
            }

            //расчет записей для тех, что идут после записи с измененным весом
            for (var x = elementNumber + 1; x < group.Count; x++)
            {
                // Shifting stops at the next changed record, because that record is handled on its
                // own turn of the outer loop. Only unchanged stored records are moved here, and
                // they are marked HasChanges so the reverse pass writes their new weight.
                if (group[x].WeightChanged)
                    break;

                // Unchanged records are bumped only when they collide or fall below their
                // predecessor; an existing gap after them is kept, so [2*, 2, 5] becomes [2*, 3,
                // 5], not [2*, 3, 4].
                if (group[x].Weight <= group[x - 1].Weight)
                {
                    group[x].Weight = group[x - 1].Weight + 1;
                    group[x].HasChanges = true;
                }
            }
        }

        //максимальный вес в группе
        var maxWeight = group.Select(p => p.Weight).Max();
        //записям без веса назначаем веса после максимального
        foreach (var dataWeight in group.Where(p => p.Weight == null))
        {
            dataWeight.Weight = ++maxWeight;
            if (dataWeight.WeightChanged)
                dataWeight.Entity[dataWeight.WeightFieldName] = dataWeight.Weight;
            else
                dataWeight.HasChanges = true;
        }
    }

    private class Children10
    {
        public string WeightFieldName { get; init; }
        public List<IKeyedEntity> WeightList { get; init; }
    }

    /// <summary>
    /// запись о группе сущностей с одним весом
    /// </summary>
    public sealed class EntityGroupInfo(
        string weightName,
        object rootEntity,
        Func<object, object, bool> groupingExpression,
        Func<IDataContext, List<StoredWeightInfo>, List<StoredWeightInfo>> whenGroupsFormed = null)
    {
        /// <summary>
        /// корень группы
        /// </summary>
        public object RootEntity { get; } = rootEntity;

        /// <summary>
        /// выражение, по которому сущности группируются
        /// </summary>
        public Func<object, object, bool> GroupingExpression { get; } = groupingExpression;

        /// <summary>
        /// имя поля, содержащего вес
        /// </summary>
        public string WeightName { get; } = weightName;

        /// <summary>
        /// метод-обработчик, запускаемый после формирования всей группы
        /// </summary>
        public Func<IDataContext, List<StoredWeightInfo>, List<StoredWeightInfo>> WhenGroupsFormed { get; } = whenGroupsFormed;
    }
}
