/*
 * Immutable bundle of a key name, a query factory and per-key WeightChangeLogic settings, stored
 * as given without checks or copies.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;

public class WeightChangeParams
{
    public WeightChangeParams(string entityPk, Func<IDataContext, IQueryable<IKeyedEntity>> query, Dictionary<string, WeightChangeLogic> columnsWithLogic)
    {
        EntityPK = entityPk;
        // Kept as a delegate, so the query is built only when it is called with a supplied
        // IDataContext.
        Query = query;
        ColumnsWithLogic = columnsWithLogic;
    }

    public string EntityPK { get; }
    public Func<IDataContext, IQueryable<IKeyedEntity>> Query { get; }
    public Dictionary<string, WeightChangeLogic> ColumnsWithLogic { get; }
}
