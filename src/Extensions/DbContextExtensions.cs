/*
 * Sets Entity Framework Core change-tracking states on entities through IDbContext.Entry, so that
 * a later save inserts, updates or deletes them. Every method rejects a null entity before
 * touching the context.
 */
namespace Briraria.Delo.Platform.Storage.Extensions
{
    using System;
    using System.Collections.Generic;

    using Briraria.Platform.Storage;

    public static class DbContextExtensions
    {
        /// <summary>
        /// A detached entity is attached as Modified, so a save writes all its columns. An entity
        /// that is already tracked keeps its current state, including Added or Deleted. The same
        /// instance is returned so the call can be chained.
        /// </summary>
        public static T EnsureTracked<T>(
            this IDbContext dataContext,
            T entity
        ) where T : class
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            var entry = dataContext.Entry(entity);

            if (entry.State == Microsoft.EntityFrameworkCore.EntityState.Detached)
            {
                entry.State = Microsoft.EntityFrameworkCore.EntityState.Modified;
            }

            return entity;
        }

        public static void SetAddedState<T>(
            this IDbContext dataContext,
            T entity) where T : class
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            dataContext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Added;
        }

        /// <summary>
        /// The parent is marked Added first and then each child in enumeration order. The
        /// collection must not be null but may be empty, in which case only the parent is added.
        /// </summary>
        public static void SetAddedState<T, TChild>(
            this IDbContext dataContext,
            T entity,
            IEnumerable<TChild> collection) where T : class
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            dataContext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Added;

            foreach (var child in collection)
            {
                dataContext.Entry(child).State = Microsoft.EntityFrameworkCore.EntityState.Added;
            }
        }

        public static void SetDeletedState<T>(
            this IDbContext dataContext,
            T entity) where T : class
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // Setting Deleted on a detached entity attaches it, so a later save issues a delete by
            // its key values without the entity having been loaded first.
            dataContext.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Deleted;
        }
    }
}
