/*
 * Immutable settings that pair optional grouping field names with an optional entity exclusion
 * predicate, with no validation.
 */
using Briraria.Platform.Storage;
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;

public sealed class WeightChangeLogic
{
    /// <summary>
    /// Both arguments default to null, so either property may be null.
    /// </summary>
    public WeightChangeLogic(IEnumerable<string> groupingFields = null, Func<IKeyedEntity, bool> excludeCondition = null)
    {
        GroupingFields = groupingFields;
        ExcludeCondition = excludeCondition;
    }
    public IEnumerable<string> GroupingFields { get; }
    public Func<IKeyedEntity, bool> ExcludeCondition { get; }
}
