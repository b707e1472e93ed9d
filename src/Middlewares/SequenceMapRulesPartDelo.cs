/*
 * Holds three static lookup tables keyed by an entity's main interface type and exposes them
 * through the ISequenceMapRulesPart properties. One lists types skipped entirely, one names the
 * key column for types whose key is not their primary key, and one gives types a formula column
 * plus a getter that builds its string value. The seven classifier types appear in both the
 * key-column and formula tables, while ISevAssociation appears only in the formula table.
 */
using System;
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Middlewares;

internal class SequenceMapRulesPartDelo : ISequenceMapRulesPart
{
    /// <summary>
    /// Типы, у которых ключевая колонка не берется из первичного ключа
    /// </summary>
    private static readonly Dictionary<Type, string> _notPkTypes = new()
    {
        { typeof(IArCategory), nameof(IArCategory.IsnNode) },
        { typeof(ICitstatusCl), nameof(ICitstatusCl.IsnNode) },
        { typeof(IDepartment), nameof(IDepartment.IsnNode) },
        { typeof(IDocgroupCl), nameof(IDocgroupCl.IsnNode) },
        { typeof(IOrganizCl), nameof(IOrganizCl.IsnNode) },
        { typeof(IRegionCl), nameof(IRegionCl.IsnNode) },
        { typeof(IRubricCl), nameof(IRubricCl.IsnNode) },
    };
    
    /// <summary>
    /// Lookup is by exact Type, so any other interface of the same entity does not match. The
    /// property hands out this shared static set itself, so a change made through it affects every
    /// instance.
    /// </summary>
    private static readonly HashSet<Type> _excludedTypes = new()
    {
        typeof(IArCitizenValue),
        typeof(IArRubricValue),
        typeof(IArPrjValue),
        typeof(IArRcValue),
        typeof(IArOrganizValue),
        typeof(IBufMessageFields),
        typeof(Licensing.ILicense),
        typeof(IProtWrite),
        typeof(IProtInfo),
        typeof(IBufFolder),
        typeof(IMedoParticipant),
    };
    
    /// <summary>
    /// Each value pairs the formula column name with a getter that produces its string. The node
    /// types cast Due to string, so a non-string value throws InvalidCastException. ISevAssociation
    /// joins ObjectId and ObjectName with a space, e.g. -10001 and Doc give "-10001 Doc".
    /// </summary>
    private static readonly Dictionary<Type, (string, Func<IKeyedEntity, string>)> _formulaTypes = new()
    {
        { typeof(IArCategory), (nameof(IArCategory.Due), (ent) => (string)ent[nameof(IArCategory.Due)]) },
        { typeof(ICitstatusCl), (nameof(ICitstatusCl.Due), (ent) => (string)ent[nameof(ICitstatusCl.Due)]) },
        { typeof(IDepartment), (nameof(IDepartment.Due), (ent) => (string)ent[nameof(IDepartment.Due)]) },
        { typeof(IDocgroupCl), (nameof(IDocgroupCl.Due), (ent) => (string)ent[nameof(IDocgroupCl.Due)]) },
        { typeof(IOrganizCl), (nameof(IOrganizCl.Due), (ent) => (string)ent[nameof(IOrganizCl.Due)]) },
        { typeof(IRegionCl), (nameof(IRegionCl.Due), (ent) => (string)ent[nameof(IRegionCl.Due)]) },
        { typeof(IRubricCl), (nameof(IRubricCl.Due), (ent) => (string)ent[nameof(IRubricCl.Due)]) },
        { typeof(ISevAssociation), (nameof(ISevAssociation.ObjectId), (ent) => $"{ent[nameof(ISevAssociation.ObjectId)]} {ent[nameof(ISevAssociation.ObjectName)]}") },
    };
    
    /// <summary>
    /// Сущности которые заблокированы к добавлению в карту последовательности
    /// </summary>
    public HashSet<Type> ExcludedTypes => _excludedTypes;

    public Dictionary<Type, string> NotPkTypes => _notPkTypes;

    public Dictionary<Type, (string, Func<IKeyedEntity, string>)> FormulaTypes => _formulaTypes;
}
