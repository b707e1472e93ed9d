/*
 * Holds the per-type head rules used by the head mutation middleware, merged from all registered
 * map parts. When parts register the same type, the first part's rules object is kept and extended
 * in place.
 */
using System;
using System.Collections.Generic;

using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    internal class MutationLogicHeadMap
    {
        private readonly Dictionary<Type, MutationLogicHeadRules> _entities = new Dictionary<Type, MutationLogicHeadRules>();

        internal IReadOnlyDictionary<Type, MutationLogicHeadRules> Entities => _entities;

        public MutationLogicHeadMap(IEnumerable<IMutationLogicHeadMapPart> entities = null)
        {
            // With no parts, or a null sequence, the map stays empty.
            if (entities.NullableAny())
            {
                foreach (var entity in entities)
                {
                    foreach (var mutationLogicRulesModel in entity.Entities)
                    {
                        // For a duplicate type, child lists and single-child functions are
                        // appended, creating the lists if they were null.
                        if (_entities.TryGetValue(mutationLogicRulesModel.Key, out var rules))
                        {
                            if (mutationLogicRulesModel.Value.ChildLists != null)
                            {
                                (rules.ChildLists ??= []).AddRange(mutationLogicRulesModel.Value.ChildLists);
                            }
                            if (mutationLogicRulesModel.Value.ChildEntities != null)
                            {
                                (rules.ChildEntities ??= []).AddRange(mutationLogicRulesModel.Value.ChildEntities);
                            }

                            // The first non-null GetOrder wins. If parts A then B both give one,
                            // A's is kept; if A gives none, B's is used.
                            if (mutationLogicRulesModel.Value.GetOrder != null && rules.GetOrder == null)
                            {
                                rules.GetOrder = mutationLogicRulesModel.Value.GetOrder;
                            }
                        }
                        else
                        {
                            _entities.Add(mutationLogicRulesModel.Key, mutationLogicRulesModel.Value);
                        }
                    }
                }
            }
        }
    }
}
