/*
 * Groups EF Core EntityState values into named predicates over Added, Modified, Deleted and
 * Unchanged. Detached matches none of them.
 */
using Microsoft.EntityFrameworkCore;

using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static class EntityStateExtensions
    {
        /// <summary>
        /// True for the three states that SaveChanges writes to the database. Unchanged gives
        /// false.
        /// </summary>
        public static bool HasAnyChange(this EntityState state)
        {
            return state == EntityState.Added || state == EntityState.Deleted || state == EntityState.Modified;
        }

        public static bool IsAddOrUpdate(this EntityState state)
        {
            return state == EntityState.Added || state == EntityState.Modified;
        }

        public static bool IsUpdateOrDelete(this EntityState state)
        {
            return state == EntityState.Modified || state == EntityState.Deleted;
        }

        /// <summary>
        /// The only predicate that includes Unchanged but not Added: it is true for a tracked
        /// existing entity, edited or not.
        /// </summary>
        public static bool IsUpdateOrUnchanged(this EntityState state)
        {
            return state == EntityState.Modified || state == EntityState.Unchanged;
        }
        
        public static bool IsAddOrDelete(this EntityState state)
        {
            return state == EntityState.Added || state == EntityState.Deleted;
        }

        public static bool IsAddOrUpdateOrUnchanged(this EntityState state)
        {
            return state == EntityState.Added || state == EntityState.Modified || state == EntityState.Unchanged;
        }
    }
}
