/*
 * Filters the entities an EF Core ChangeTracker currently tracks. It selects either by CLR type
 * through Entries<T>, or by the exact type that GetDataContextMainInterface returns, and can
 * narrow the result further with a predicate on each entry.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static class ChangeTrackerExtensions
    {
        public static IEnumerable<T> Get<T>(this ChangeTracker changeTracker)
            where T : class, IKeyedEntity
        {
            return changeTracker.Entries<T>().Select(p => p.Entity);
        }

        public static IEnumerable<IKeyedEntity> Get(this ChangeTracker changeTracker, Type mainInterface)
        {
            // Type equality here is exact, not assignability. Each result is a lazy LINQ sequence
            // that is evaluated only when enumerated.
            return changeTracker.Entries().Where(p => p.Entity.GetDataContextMainInterface() == mainInterface).Select(p => (IKeyedEntity)p.Entity);
        }

        public static IEnumerable<T> Get<T>(this ChangeTracker changeTracker, Func<EntityEntry, bool> condition)
            where T : class, IKeyedEntity
        {
            return changeTracker.Entries<T>().Where(condition).Select(p => (T)p.Entity);
        }

        public static IEnumerable<IKeyedEntity> Get(this ChangeTracker changeTracker, Type mainInterface, Func<EntityEntry, bool> condition)
        {
            return changeTracker.Entries().Where(p => p.Entity.GetDataContextMainInterface() == mainInterface).Where(condition).Select(p => (IKeyedEntity)p.Entity);
        }
    }
}
