/*
 * Builds two lookup tables once, when the object is constructed. The first maps each aspect logic
 * type to its map item. The second maps each entity type to a mutation logic creator. Aspect parts
 * are loaded first, because every new creator receives the ordered list of aspect types that apply
 * to its entity type from AddServiceLogics. A duplicate aspect type throws. When a mutation part
 * registers an entity type that is already mapped, its factory is appended to the existing creator
 * as additional logic. This throws instead when the existing creator holds an old-style factory.
 */
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
using Briraria.Platform.Metadata;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using GraphQLParser.AST;
using LazyCache;
using Microsoft.Extensions.Logging;

namespace Briraria.Delo.Platform.Storage.Services.Logic
{
    internal class MutationLogicMap
    {
        /// <summary>
        /// Keyed by aspect logic type; each item's Types lists the entity types that the aspect
        /// covers.
        /// </summary>
        private readonly Dictionary<Type, MutationLogicAspectMapItem> _aspectLogicMap = new();

        /// <summary>
        /// Keyed by entity type; the first registration becomes the creator's primary factory and
        /// later ones are stacked inside it.
        /// </summary>
        private readonly Dictionary<Type, MutationLogicCreator> _logicMap = new();

        public IReadOnlyDictionary<Type, MutationLogicCreator> LogicMap => _logicMap;

        public IReadOnlyDictionary<Type, MutationLogicAspectMapItem> LogicAspectMap => _aspectLogicMap;

        public MutationLogicMap(
            ILogger<MutationLogicMap> logger,
            IEnumerable<IMutationLogicAspectMapPart>? aspectLogicMaps = null,
            IEnumerable<IMutationLogicMapPart>? mutationLogicMaps = null)
        {
            // This loop must run before the mutation loop, since AddServiceLogics reads the
            // completed aspect map for every new creator.
            if (aspectLogicMaps != null)
            {
                foreach (var aspectMapPart in aspectLogicMaps)
                {
                    foreach (var supportedType in aspectMapPart.SupportedTypes)
                    {
                        // The explicit check makes the error name the duplicated type, instead of
                        // leaving Dictionary.Add to throw its generic exception.
                        if (_aspectLogicMap.ContainsKey(supportedType.Key))
                            throw new InvalidOperationException($"Type {supportedType.Key.FullName} already register in IMutationLogicAspectMap. {{MutationLogicMap}}");
                        _aspectLogicMap.Add(supportedType.Key, supportedType.Value);
                    }
                }
            }

            if (mutationLogicMaps != null)
            {
                foreach (var mutationLogicMap in mutationLogicMaps)
                {
                    foreach (var type in mutationLogicMap.SupportedTypes)
                    {
                        // One item can cover several entity types, and each of them is handled on
                        // its own.
                        foreach (var t in type.Types)
                        {
                            if (_logicMap.TryGetValue(t, out MutationLogicCreator? value))
                            {
                                // A creator built from an old-style factory cannot take additional
                                // logics, so a second registration for its type fails.
                                if (value.BaseMutationLogicOld != null)
                                    throw new InvalidOperationException($"Type {t.FullName} already register in IMutationLogicMapPart. {{MutationLogicMap}}");

                                // Each added entry carries its own IsOverride flag, and the
                                // DB-helper factory is chosen over the plain one when the item has
                                // it.
                                if (type.BaseMutationLogicWithDbHelper != null)
                                    value.AdditionalMutationLogicsWithDbHelper.Add((type.BaseMutationLogicWithDbHelper, type.IsOverride));
                                else
                                    value.AdditionalMutationLogics.Add((type.BaseMutationLogic, type.IsOverride));
                            }
                            else
                            {
                                // Precedence is old-style, then DB-helper, then plain; the
                                // old-style creator is built without the IsOverride flag.
                                if (type.BaseMutationLogicOld != null)
                                {
                                    logger.LogWarning($"Type {t.FullName} use BaseMutationLogicOld which is obsolete. Instead use BaseMutationLogic.");
                                    _logicMap.Add(t, new MutationLogicCreator(type.BaseMutationLogicOld, AddServiceLogics(t)));
                                }
                                else if (type.BaseMutationLogicWithDbHelper != null)
                                {
                                    _logicMap.Add(t, new MutationLogicCreator(type.BaseMutationLogicWithDbHelper, AddServiceLogics(t), type.IsOverride));
                                }
                                else
                                {
                                    _logicMap.Add(t, new MutationLogicCreator(type.BaseMutationLogic, AddServiceLogics(t), type.IsOverride));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Aspects are sorted by Order ascending, and one with null Types applies to every entity
        /// type. Example: A (Order 2, Types null) and B (Order 1, Types [X]) give [B, A] for X and
        /// [A] for any other type.
        /// </summary>
        private IEnumerable<Type> AddServiceLogics(Type entityType)
        {
            List<Type> list = [];
            foreach (var item in _aspectLogicMap.OrderBy(p => p.Value.Order))
            {
                if (item.Value.Types == null || item.Value.Types.Contains(entityType))
                {
                    list.Add(item.Key);
                }
            }

            return list;
        }
    }
}
