/*
 * Picks and builds the mutation logic object for a tracked entity, and collects the aspect objects
 * that run around it. CreateLogicAsync looks up the entity's main interface in the map, asks the
 * base selector and then the additional selectors for a logic type, settles which one wins, and
 * creates it with the service provider and context. The GetAspectLogics calls also record aspects
 * that need reverse actions in two dictionaries held by the factory. GetReverseAspectLogics and
 * GetReverseFirstAspectLogics later return those sorted by map order, so the reverse getters only
 * see aspects from entries that already went through GetAspectLogics or GetAspectLogicsFirst.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Briraria.Delo.Platform.Storage.Services.Logic;

internal class MutationLogicFactory
{
    private readonly IServiceProvider _serviceProvider;
    private readonly MutationLogicMap _map;
    /// <summary>
    /// Aspect instances keyed by their runtime type. ToDictionary throws if two supplied aspects
    /// share a type, and indexing with a mapped type that was never registered throws
    /// KeyNotFoundException.
    /// </summary>
    private readonly IReadOnlyDictionary<Type, MutationLogicAspectBase> _logicAspects;
    private readonly IEnumerable<IUnchangedEntitiesForLogicProcessor> _unchangedEntitiesProcessors;
    private readonly DataContextHelperService _dataContextHelper;
    /// <summary>
    /// These two dictionaries build up across calls for the factory's lifetime; this class adds to
    /// them and never removes anything.
    /// </summary>
    private readonly Dictionary<Type, MutationLogicAspectBase> _logicAspectsReverse = new ();
    private readonly Dictionary<Type, MutationLogicAspectBase> _logicAspectsReverseFirst = new ();

    public MutationLogicFactory(
            IServiceProvider serviceProvider,
            MutationLogicMap map,
            IEnumerable<IUnchangedEntitiesForLogicProcessor> unchangedEntitiesProcessors,
            DataContextHelperService dataContextHelper,
            IEnumerable<MutationLogicAspectBase>? logicAspects = null)
    {
        _serviceProvider = serviceProvider;
        _map = map;
        _unchangedEntitiesProcessors = unchangedEntitiesProcessors;
        _dataContextHelper = dataContextHelper;
        _logicAspects = logicAspects == null
            ? new Dictionary<Type, MutationLogicAspectBase>()
            : logicAspects.ToDictionary(p => p.GetType());
    }

    /// <summary>
    /// Returns false if the head-logic argument already lists this entity as processed. Otherwise
    /// each processor is awaited in turn, stopping at the first one that answers true. The result
    /// is false when no processor answers true or there are none.
    /// </summary>
    public async Task<bool> NeedLogicProcessingAsync(EntityEntry entry, MutationContext context)
    {
        if (context.TryGetValue<CustomArgumentPassFromHeadLogic>(out var customArgumentPassFromHeadLogic))
        {
            // The cast requires the entity to implement IKeyedEntity; otherwise it throws
            // InvalidCastException.
            if (customArgumentPassFromHeadLogic.ProcessedEntities.Contains((IKeyedEntity)entry.Entity))
            {
                return false;
            }
        }

        foreach (var processor in _unchangedEntitiesProcessors)
        {
            if (await processor.NeedLogicProcessingAsync(entry, context))
            {
                return true;
            }
        }

        return false;
    }

    public async Task<MutationLogic.BaseMutationLogic> CreateLogicAsync(MutationContext context, EntityEntry entityEntry)
    {
        var mainType = entityEntry.Entity.GetDataContextMainInterface();
        if (_map.LogicMap.TryGetValue(mainType, out var creator))
        {
            // When a legacy delegate is set, it wins outright, and the additional selectors and
            // override flags are never consulted.
            if (creator.BaseMutationLogicOld is not null)
            {
                return creator.BaseMutationLogicOld
                    .Invoke((IKeyedEntity)entityEntry.Entity, _serviceProvider, context);
            }
            
            var currentMutationLogicType = creator.BaseMutationLogicWithDbHelper is null
                ? creator.BaseMutationLogic.Invoke((IKeyedEntity)entityEntry.Entity)
                : await creator.BaseMutationLogicWithDbHelper.Invoke((IKeyedEntity)entityEntry.Entity, _dataContextHelper, context.CancellationToken);

            // The two counters track how many real candidates of each kind (plain or override)
            // have been seen. isOverride marks that the current choice came from an override
            // selector and must not be replaced.
            var initialCount = 0;
            var overrideCount = 0;
            var isOverride = false;
            // A selector that returns DeniedMutationLogic means it does not apply, so it counts
            // toward neither kind.
            if (currentMutationLogicType != typeof(DeniedMutationLogic))
            {
                if (creator.IsOverride)
                {
                    overrideCount++;
                }
                else
                {
                    initialCount++;
                }

                isOverride = creator.IsOverride;
            }

            if (creator.AdditionalMutationLogicsWithDbHelper.Any())
            {
                foreach (var (mutationLogicCreator, additionalIsOverride) in creator.AdditionalMutationLogicsWithDbHelper)
                {
                    var additionalMutationLogicType = await mutationLogicCreator((IKeyedEntity)entityEntry.Entity, _dataContextHelper, context.CancellationToken);
                    if (additionalMutationLogicType != typeof(DeniedMutationLogic))
                    {
                        if (additionalIsOverride)
                        {
                            overrideCount++;
                        }
                        else
                        {
                            initialCount++;
                        }
                    }

                    // Two real candidates of the same kind are a conflict. Example: base plain A,
                    // then additional plain B gives initialCount 2 with both types not denied, so
                    // the method throws.
                    if (initialCount > 1 || overrideCount > 1)
                    {
                        if (additionalMutationLogicType != typeof(DeniedMutationLogic) &&
                            currentMutationLogicType != typeof(DeniedMutationLogic))
                        {
                            throw new InvalidOperationException(
                                $"MutationLogics \"{currentMutationLogicType.Name}\" and \"{additionalMutationLogicType.Name}\" for type \"{mainType.Name}\" has same conditions.");
                        }
                    }

                    // Replacement happens only while no override candidate holds the choice, so an
                    // override wins over a plain one in either order. Example: base plain A, then
                    // additional override B gives B with isOverride true.
                    if (additionalMutationLogicType != typeof(DeniedMutationLogic) &&
                        !isOverride)
                    {
                        currentMutationLogicType = additionalMutationLogicType;
                        isOverride = additionalIsOverride;
                    }
                }
            }

            // Synchronous selectors follow the same rules. They run after all DB-helper selectors,
            // and the counters and current choice carry over between the two loops.
            if (creator.AdditionalMutationLogics.Any())
            {
                foreach (var (mutationLogicCreator, additionalIsOverride) in creator.AdditionalMutationLogics)
                {
                    var additionalMutationLogicType = mutationLogicCreator((IKeyedEntity)entityEntry.Entity);
                    if (additionalMutationLogicType != typeof(DeniedMutationLogic))
                    {
                        if (additionalIsOverride)
                        {
                            overrideCount++;
                        }
                        else
                        {
                            initialCount++;
                        }
                    }

                    if (initialCount > 1 || overrideCount > 1)
                    {
                        if (additionalMutationLogicType != typeof(DeniedMutationLogic) &&
                            currentMutationLogicType != typeof(DeniedMutationLogic))
                        {
                            throw new InvalidOperationException(
                                $"MutationLogics \"{currentMutationLogicType.Name}\" and \"{additionalMutationLogicType.Name}\" for type \"{mainType.Name}\" has same conditions.");
                        }
                    }

                    if (additionalMutationLogicType != typeof(DeniedMutationLogic) &&
                        !isOverride)
                    {
                        currentMutationLogicType = additionalMutationLogicType;
                        isOverride = additionalIsOverride;
                    }
                }
            }

            // If every selector returned DeniedMutationLogic, that type itself is created here.
            // The chosen type needs a constructor that accepts the service provider and the
            // context.
            return (MutationLogic.BaseMutationLogic)Activator
                .CreateInstance(currentMutationLogicType, _serviceProvider, context);
        }

        // Entity types with no map entry always get DeniedMutationLogic.
        return new DeniedMutationLogic(_serviceProvider, context);
    }

    public IEnumerable<MutationLogicAspectBase> GetAspectLogicsFirst(EntityEntry entityEntry) =>
        GetAspectLogics(true, entityEntry);

    public IEnumerable<MutationLogicAspectBase> GetAspectLogics(EntityEntry entityEntry) =>
        GetAspectLogics(false, entityEntry);

    /// <summary>
    /// Returns the aspects whose ApplyFirst matches the flag, in the map's AspectLogics order, or
    /// an empty list for an unmapped type. As a side effect, each one with ApplyReverse is stored
    /// in the reverse-first or reverse dictionary, chosen by ApplyReverseFirst. The ContainsKey
    /// checks keep one instance per type across many entries.
    /// </summary>
    private List<MutationLogicAspectBase> GetAspectLogics(bool applyFirst, EntityEntry entityEntry)
    {
        var mainType = entityEntry.Entity.GetDataContextMainInterface();
        var res = new List<MutationLogicAspectBase>();
        if (_map.LogicMap.TryGetValue(mainType, out var creator))
        {
            foreach (var type in creator.AspectLogics)
            {
                if (_logicAspects[type].ApplyFirst == applyFirst)
                {
                    if (_logicAspects[type].ApplyReverse)
                    {
                        if (_logicAspects[type].ApplyReverseFirst)
                        {
                            if (!_logicAspectsReverseFirst.ContainsKey(type))
                            {
                                _logicAspectsReverseFirst.Add(type, _logicAspects[type]);
                            }
                        }
                        else if (!_logicAspectsReverse.ContainsKey(type))
                        {
                            _logicAspectsReverse.Add(type, _logicAspects[type]);
                        }
                    }
                    res.Add(_logicAspects[type]);
                }
            }
        }

        return res;
    }
    
    /// <summary>
    /// Sorted by ascending Order from LogicAspectMap. Every recorded type must have an entry there,
    /// or the lookup throws.
    /// </summary>
    public IEnumerable<MutationLogicAspectBase> GetReverseAspectLogics()
    {
        var logics = new List<MutationLogicAspectBase>();
        foreach (var aspect in _logicAspectsReverse.OrderBy(p => _map.LogicAspectMap[p.Key].Order))
        {
            logics.Add(aspect.Value);
        }
        return logics;
    }

    /// <summary>
    /// Same as GetReverseAspectLogics, but over the aspects recorded as reverse-first.
    /// </summary>
    public IEnumerable<MutationLogicAspectBase> GetReverseFirstAspectLogics()
    {
        var logics = new List<MutationLogicAspectBase>();
        foreach (var aspect in _logicAspectsReverseFirst.OrderBy(p => _map.LogicAspectMap[p.Key].Order))
        {
            logics.Add(aspect.Value);
        }
        return logics;
    }
}
