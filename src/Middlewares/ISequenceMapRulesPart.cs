/*
 * Describes sequence rules per entity type: a set of excluded types, types mapped to a string, and
 * formula types.
 */
using Briraria.Platform.Storage;
using System;
using System.Collections.Generic;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    public interface ISequenceMapRulesPart
    {
        HashSet<Type> ExcludedTypes { get; }
        Dictionary<Type, string> NotPkTypes { get; }
        /// <summary>
        /// Each entry pairs a sequence name with a function that computes a string from the entity.
        /// </summary>
        Dictionary<Type, (string seqName, Func <IKeyedEntity, string> predicate)> FormulaTypes { get; }
    }

}
