/*
 * Merges every registered ISequenceMapRulesPart into three lookups used when ordering mutation
 * logic. They hold the types left out of sorting, the types whose key column differs from the
 * primary key, and the types sorted by a key computed from the entity. A type found twice in the
 * same lookup stops construction with InvalidOperationException, so no part can override another's
 * entry. One type may still appear in more than one lookup.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Platform.Storage;
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    /// <summary>
    /// Правила мидлвари, отвечающей за последовательность применения логики.
    /// </summary>
    public class SequenceMapRules
    {
        /// <summary>
        /// Исключённые из сортировки типы.
        /// </summary>
        public HashSet<Type> ExcludedTypes { get; }
        
        /// <summary>
        /// Типы, в которых пк называется иначе.
        /// </summary>
        public Dictionary<Type, string> NotPkTypes { get; }
        
        /// <summary>
        /// Типы, которые будут сортироваться по ключам из выражения.
        /// </summary>
        public Dictionary<Type, (string sortColumn, Func<IKeyedEntity, string> getKey)> FormulaTypes { get; }
        
        public SequenceMapRules(IEnumerable<ISequenceMapRulesPart> rules)
        {
            ExcludedTypes = new HashSet<Type>();
            NotPkTypes = new Dictionary<Type, string>();
            FormulaTypes = new Dictionary<Type, (string sortColumn, Func<IKeyedEntity, string> getKey)>();
            
            // Parts are merged in enumeration order; since duplicates throw instead of
            // overwriting, that order changes only which duplicate is reported.
            foreach (var rule in rules)
            {
                // A part's collection is walked only when NullableAny returns true for it.
                if (rule.ExcludedTypes.NullableAny())
                {
                    foreach (var excludedType in rule.ExcludedTypes)
                    {
                        if (ExcludedTypes.Contains(excludedType))
                        {
                            throw new InvalidOperationException($"The type {excludedType} already registered in ExcludedTypes");
                        }
                        
                        ExcludedTypes.Add(excludedType);
                    }
                }
                
                // MutationLogicWare.GetSeqOrder reads these columns in place of the model's
                // primary key, which also covers types whose primary key is not a single column;
                // the column value counts only when it is a long.
                if (rule.NotPkTypes.NullableAny())
                {
                    foreach (var notPkType in rule.NotPkTypes)
                    {
                        if (NotPkTypes.ContainsKey(notPkType.Key))
                        {
                            throw new InvalidOperationException($"The type {notPkType.Key} already registered in NotPkTypes");
                        }
                        
                        NotPkTypes.Add(notPkType.Key, notPkType.Value);
                    }
                }
                
                if (rule.FormulaTypes.NullableAny())
                {
                    foreach (var type in rule.FormulaTypes)
                    {
                        if (FormulaTypes.ContainsKey(type.Key))
                        {
                            throw new InvalidOperationException($"The type {type.Key} already registered in FormulaTypes");
                        }
                        
                        FormulaTypes.Add(type.Key, type.Value);
                    }
                }
            }
        }
    }
}
