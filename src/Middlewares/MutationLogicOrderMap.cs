/*
 * Builds one lookup from entity type to ordering function by merging the EntitiesOrder tables of
 * all supplied parts, and answers order queries for tracked entries. A type that has no entry gets
 * a fixed fallback order.
 */
using System;
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    public class MutationLogicOrderMap
    {
        private readonly IReadOnlyDictionary<Type,
            Func<EntityEntry, IDbContext, IEnumerable<EntityEntry>, long>>
            _entitiesOrder;

        /// <summary>
        /// Walks every part's EntitiesOrder in sequence. A type claimed by two entries, in the same
        /// part or in different parts, throws InvalidOperationException.
        /// </summary>
        public MutationLogicOrderMap(IEnumerable<MutationLogicOrderMapPartBase> orderMapParts = null)
        {
            var entitiesOrder =
                new Dictionary<Type,
                    Func<EntityEntry, IDbContext, IEnumerable<EntityEntry>, long>>();

            // NullableAny guards the loops so that the parameter's null default can be passed.
            if (orderMapParts.NullableAny())
                foreach (var orderMapPart in orderMapParts)
                    foreach (var part in orderMapPart.EntitiesOrder)
                    {
                        if (entitiesOrder.ContainsKey(part.Key))
                        {
                            throw new InvalidOperationException(
                                $"The type {part.Key.FullName} already added to MutationLogicEntitiesOrderBase. {{MutationLogicEntitiesOrderMap}}");
                        }
                        
                        // Each closure captures its own part and base order, so the part's virtual
                        // GetOrder can adjust the base value per entry.
                        Func<EntityEntry, IDbContext, IEnumerable<EntityEntry>, long> func =
                            (ee, db, iee) => orderMapPart.GetOrder(ee, part.Value, db, iee);

                        entitiesOrder.Add(part.Key, func);
                    }

            _entitiesOrder = entitiesOrder;
        }

        public long GetOrder(EntityEntry entry, IDbContext db, IEnumerable<EntityEntry> entries)
        {
            // Returned for any type without a registered order, which places such entries after
            // types with smaller registered orders.
            const long defaultOrder = 999999;
            
            // The lookup uses the entity's main data-context interface rather than its runtime
            // class.
            var entityType = entry.Entity.GetDataContextMainInterface();
            if (_entitiesOrder.TryGetValue(entityType, out var orderFunc))
            {
                return orderFunc(entry, db, entries);
            }
            
            return defaultOrder;
        }
    }

    public abstract class MutationLogicOrderMapPartBase
    {
        public abstract IReadOnlyDictionary<Type, long> EntitiesOrder { get; }

        /// <summary>
        /// By default returns the table's base order unchanged. Subclasses can override it to
        /// compute an order from the entry, the context or the other entries.
        /// </summary>
        public virtual long GetOrder(EntityEntry entry, long order, IDbContext db, IEnumerable<EntityEntry> entries)
        {
            return order;
        }
    }
}
