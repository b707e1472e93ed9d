/*
 * Immutable bundle of a weight field name with the delegates and settings used for it. The first
 * constructor takes the obsolete NeighborKey and no ExcludeCondition2; the second requires
 * ExcludeCondition2 and leaves NeighborKey null. Optional delegates and ParentType stay null
 * unless given, and Set0to1 defaults to true.
 */
using System.Diagnostics.CodeAnalysis;
using Briraria.Platform.Storage;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;

public sealed class WeightParamsRecord
{
    /// <summary>
    /// DisallowNull only informs nullable analysis; neither constructor checks its arguments for
    /// null.
    /// </summary>
    public WeightParamsRecord(
        [DisallowNull] string weightFieldName,
        [DisallowNull] Func<DataContextHelperService, EntityEntry, CancellationToken, Task<IEnumerable<IKeyedEntity>>> extractor,
        Func<object, object, bool> groupingExpression = null,
        Func<IDataContext, EntityEntry, bool> excludeCondition = null,
        Func<IDataContext, List<StoredWeightInfo>, List<StoredWeightInfo>> whenGroupsFormed = null,
        Type parentType = null,
        string neighborKey = null,
        bool set0to1 = true)
    {
        WeightFieldName = weightFieldName;
        Extractor = extractor;
        GroupingExpression = groupingExpression;
        ExcludeCondition = excludeCondition;
        WhenGroupsFormed = whenGroupsFormed;
        ParentType = parentType;
        NeighborKey = neighborKey;
        Set0to1 = set0to1;
    }

    public WeightParamsRecord(
        [DisallowNull] string weightFieldName,
        [DisallowNull] Func<DataContextHelperService, EntityEntry, CancellationToken, Task<IEnumerable<IKeyedEntity>>> extractor,
        [DisallowNull] Func<DataContextHelperService, EntityEntry, CancellationToken, Task<bool>> excludeCondition2,
        Func<object, object, bool> groupingExpression = null,
        Func<IDataContext, EntityEntry, bool> excludeCondition = null,
        Func<IDataContext, List<StoredWeightInfo>, List<StoredWeightInfo>> whenGroupsFormed = null,
        Type parentType = null,
        bool set0to1 = true)
    {
        WeightFieldName = weightFieldName;
        Extractor = extractor;
        GroupingExpression = groupingExpression;
        ExcludeCondition = excludeCondition;
        ExcludeCondition2 = excludeCondition2;
        WhenGroupsFormed = whenGroupsFormed;
        ParentType = parentType;
        Set0to1 = set0to1;
    }

    public string WeightFieldName { get; }
    /// <summary>
    /// Given the helper service, a changed entry and a cancellation token, returns asynchronously a
    /// set of keyed entities for that entry.
    /// </summary>
    public Func<DataContextHelperService, EntityEntry, CancellationToken, Task<IEnumerable<IKeyedEntity>>> Extractor { get; }

    /// <summary>
    /// Predicate over a pair of objects; null when not given.
    /// </summary>
    public Func<object, object, bool> GroupingExpression { get; }

    /// <summary>
    /// Synchronous check on the data context and an entry; its asynchronous counterpart,
    /// ExcludeCondition2, is set only by the second constructor.
    /// </summary>
    public Func<IDataContext, EntityEntry, bool> ExcludeCondition { get; }

    /// <summary>
    /// Опирается на то, что из EFCore можно узнать предыдущее состояние
    /// изменившегося объекта.
    /// </summary>
    public Func<DataContextHelperService, EntityEntry, CancellationToken, Task<bool>> ExcludeCondition2 { get; }

    /// <summary>
    /// Набор групп, сконструированный по связям документа. В эти группы не входят записи
    /// документа, например редактируемая.
    /// </summary>
    public Func<IDataContext, List<StoredWeightInfo>, List<StoredWeightInfo>> WhenGroupsFormed { get; }

    public Type ParentType { get; }

    /// <summary>
    /// Этот параметр не используется. Этот параметр позволял вносить изменения в соседний объект. 
    /// Но при этом для конкурентности заставлял всегда сохранять соседний объект
    /// </summary>
    [Obsolete("Не используется")]
    public string NeighborKey { get; }
    public bool Set0to1 { get; }
}
