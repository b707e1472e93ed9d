using System.Linq.Expressions;
using System.Reflection;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Reading entities for the business logic: by key, by columns, through a reference or a
    /// collection, or a whole table. What the operation's context tracks wins over the database, and
    /// rows read once are kept for the rest of the operation (CacheUse.Normal) until ClearCache.
    /// </summary>
    public partial class DataContextHelperService
    {
        private readonly Dictionary<(Type, string), List<IKeyedEntity>> _localCache = new();

        /// <summary>
        /// The temporary keys of the entities added by the operation (-10000 and lower) with the
        /// way to read the key that each gets on save.
        /// </summary>
        public Dictionary<IKeyedEntity, (long? Cik, Func<IKeyedEntity, long?> GetKey, string FormulaKey, Func<IKeyedEntity, string> FormulaGetStr)> SequenceMap { get; } = new();

        public IDbDateTime DbDateTime => ServiceProvider.GetRequiredService<IDbDateTime>();

        public DocgroupCachingService DocgroupCachingService => ServiceProvider.GetRequiredService<DocgroupCachingService>();

        public void ClearCache() => _localCache.Clear();

        public UserRightsHelperService UserRightsHelper() => ActivatorUtilities.CreateInstance<UserRightsHelperService>(ServiceProvider, this);

        public async Task<long> GetSeqAsync(string sequenceName, CancellationToken cancellationToken = default)
            => (await DataContext.Database.SqlQuery<long>($"select nextval({sequenceName}) as \"Value\"").ToListAsync(cancellationToken)).Single();

        public async Task<IEnumerable<T>> GetTableAsync<T>(CancellationToken cancellationToken = default, CacheUse cacheUse = CacheUse.Normal) where T : class, IKeyedEntity
            => await ReadAsync<T>(string.Empty, null, cacheUse, cancellationToken);

        /// <summary>
        /// A row of type T marked deleted that the database does not hold (added and removed within
        /// the same change, or already gone) is detached, so that the save sends no delete for it.
        /// </summary>
        public async Task DetachEntityIfDeletedAndNotInDbAsync<T>(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry entityEntry,
            CancellationToken cancellationToken = default) where T : class, IKeyedEntity
        {
            if (entityEntry.State != EntityState.Deleted || entityEntry.Entity is not T)
                return;

            if (await entityEntry.GetDatabaseValuesAsync(cancellationToken) == null)
                entityEntry.State = EntityState.Detached;
        }

        public async Task<T> GetEntityByPrimaryKeyAsync<T>(object key, CancellationToken cancellationToken = default, CacheUse cacheUse = CacheUse.Normal) where T : class, IKeyedEntity
        {
            var model = await GetDbModelAsync(cancellationToken);
            model.TryGetPrimaryKey(typeof(T), out var keyName);
            return await GetEntityByKeyAsync<T>(keyName, key, cancellationToken, cacheUse);
        }

        public Task<T> GetEntityByKeyAsync<T>(string keyName, object key, CancellationToken cancellationToken = default, CacheUse cacheUse = CacheUse.Normal) where T : class, IKeyedEntity
            => key == null ? Task.FromResult<T>(null) : GetEntityAsync<T>(cancellationToken, cacheUse, (keyName, key));

        public Task<T> GetEntityAsync<T>(CancellationToken cancellationToken, params (string Column, object Value)[] columns) where T : class, IKeyedEntity
            => GetEntityAsync<T>(cancellationToken, CacheUse.Normal, columns);

        public async Task<T> GetEntityAsync<T>(CancellationToken cancellationToken, CacheUse cacheUse, params (string Column, object Value)[] columns) where T : class, IKeyedEntity
        {
            var cacheKey = string.Join(";", columns.Select(p => $"{p.Column}={p.Value}"));
            return (await ReadAsync(cacheKey, Filter<T>(columns), cacheUse, cancellationToken)).SingleOrDefault();
        }

        /// <summary>
        /// The rows of T with the given column values.
        /// </summary>
        public Task<List<T>> GetEntitiesAsync<T>(CancellationToken cancellationToken, CacheUse cacheUse, params (string Column, object Value)[] columns) where T : class, IKeyedEntity
            => ReadAsync(string.Join(";", columns.Select(p => $"{p.Column}={p.Value}")), Filter<T>(columns), cacheUse, cancellationToken);

        /// <summary>
        /// One row of T with the given column values, where several may have them; null when none has.
        /// </summary>
        public async Task<T> GetFirstEntityAsync<T>(CancellationToken cancellationToken, params (string Column, object Value)[] columns) where T : class, IKeyedEntity
            => (await GetEntitiesAsync<T>(cancellationToken, CacheUse.Normal, columns)).FirstOrDefault();

        /// <summary>
        /// The entity that the reference of the given entity points to: the loaded one, else the one
        /// that its foreign key names.
        /// </summary>
        public async Task<T2> GetEntityFromReferenceAsync<T1, T2>(T1 entity, Expression<Func<T1, T2>> reference, CancellationToken cancellationToken = default, CacheUse cacheUse = CacheUse.Normal)
            where T1 : class, IKeyedEntity where T2 : class, IKeyedEntity
            => reference.Compile()(entity) ?? await GetEntityFromReferenceAsync<T2>(((MemberExpression)reference.Body).Member.Name, entity, cancellationToken, cacheUse);

        public async Task<T> GetEntityFromReferenceAsync<T>(string referenceName, IKeyedEntity entity, CancellationToken cancellationToken = default, CacheUse cacheUse = CacheUse.Normal) where T : class, IKeyedEntity
        {
            var navigation = DataContext.Model.FindEntityType(entity.GetType())?.FindNavigation(referenceName);
            if (navigation == null)
                return null;
            var foreignKey = navigation.ForeignKey;
            // The context's fix-up first: a row added with its parent in this operation holds the
            // parent's temporary key until the parent's real key is carried into it.
            DataContext.ChangeTracker.DetectChanges();
            // From the principal's side (a card's row of extra attributes) the row holding the key is read.
            var (keys, values) = navigation.IsOnDependent ? (foreignKey.PrincipalKey.Properties, foreignKey.Properties) : (foreignKey.Properties, foreignKey.PrincipalKey.Properties);
            var columns = keys.Zip(values, (key, value) => (key.Name, entity[value.Name])).ToArray();
            return columns.Any(p => p.Item2 == null) ? null : await GetEntityAsync<T>(cancellationToken, cacheUse, columns);
        }

        /// <summary>
        /// The children of a parent: the rows whose foreign key holds the parent's key; none for no parent.
        /// </summary>
        public async Task<IEnumerable<T>> GetCollectionAsync<T>(string foreignKeyName, string parentObjectName, string parentKeyName, IKeyedEntity parentObj,
            string collectionName, bool writeSingleObjectToCache, CancellationToken cancellationToken, CacheUse cacheUse,
            Expression<Func<T, bool>> filter, Func<IEnumerable<T>, IEnumerable<T>> select) where T : class, IKeyedEntity
        {
            // No parent has no children (callers may ask before they check the parent).
            if (parentObj == null)
                return [];
            var key = parentObj[parentKeyName];
            var filterKey = Filter<T>((foreignKeyName, key));
            var result = filter == null
                ? await ReadAsync($"{foreignKeyName}={key}", filterKey, cacheUse, cancellationToken)
                : await ReadAsync($"{foreignKeyName}={key};{filter}", filterKey, cacheUse, cancellationToken, filter);
            return select == null ? result : select(result);
        }

        private async Task<List<T>> ReadAsync<T>(string cacheKey, Expression<Func<T, bool>> filter, CacheUse cacheUse, CancellationToken cancellationToken,
            Expression<Func<T, bool>> filter2 = null) where T : class, IKeyedEntity
        {
            var key = (typeof(T), cacheKey);
            List<T> rows;
            if (cacheUse == CacheUse.Normal && _localCache.TryGetValue(key, out var cached))
                rows = cached.Cast<T>().ToList();
            else
            {
                var query = DataContext.AsQueryable<T>().AsNoTracking();
                if (filter != null)
                    query = query.Where(filter);
                if (filter2 != null)
                    query = query.Where(filter2);
                rows = await query.ToListAsync(cancellationToken);
                if (cacheUse != CacheUse.NoCache)
                    _localCache[key] = rows.Cast<IKeyedEntity>().ToList();
            }

            // What the operation tracks replaces the stored row of the same key (a row changed so
            // that it no longer matches is not found), and what it adds is found as well; a row
            // marked deleted is found as it is tracked (its owner still reads it, and callers
            // leave such rows out by their state).
            var tracked = DataContext.ChangeTracker.Entries().Where(p => p.Entity is T && p.State != EntityState.Detached).ToList();
            if (tracked.Count == 0)
                return rows;
            var match1 = filter?.Compile() ?? (_ => true);
            var match2 = filter2?.Compile() ?? (_ => true);
            Func<T, bool> match = p => match1(p) && match2(p);
            var all = tracked.Select(p => (T)p.Entity).ToList();
            var current = all.Where(match).ToList();
            return rows.Where(r => !all.Any(t => SameKey(t, r))).Concat(current).ToList();
        }

        private static bool SameKey(IKeyedEntity a, IKeyedEntity b)
            => ReferenceEquals(a, b) || (a.KeyValues.Length > 0 && a.KeyValues.SequenceEqual(b.KeyValues));

        /// <summary>
        /// p => p.Column1 == value1 &amp;&amp; ..., with each value converted to the column's type; no
        /// value for a column that cannot be empty gives a filter that matches nothing.
        /// </summary>
        private static Expression<Func<T, bool>> Filter<T>(params (string Column, object Value)[] columns)
        {
            var parameter = Expression.Parameter(typeof(T), "p");
            Expression body = Expression.Constant(true);
            foreach (var (column, value) in columns)
            {
                var property = new[] { typeof(T) }.Concat(typeof(T).GetInterfaces()).Select(p => p.GetProperty(column)).First(p => p != null);
                var member = Expression.Property(parameter, property);
                var type = Nullable.GetUnderlyingType(member.Type) ?? member.Type;
                // No value is never held by a column that cannot be empty: nothing matches.
                if (value == null && member.Type.IsValueType && Nullable.GetUnderlyingType(member.Type) == null)
                {
                    body = Expression.Constant(false);
                    continue;
                }
                var converted = value == null || value.GetType() == type ? value
                    : type.IsEnum ? Enum.ToObject(type, value)
                    : Convert.ChangeType(value, type);
                body = Expression.AndAlso(body, Expression.Equal(member, Expression.Constant(converted, member.Type)));
            }
            return Expression.Lambda<Func<T, bool>>(body, parameter);
        }

        /// <summary>
        /// Saves in a scope of its own: the data that fillData puts into the scope's data context is
        /// saved through the mutation pipeline with the user and data of the given context.
        /// </summary>
        public async Task SaveScopedChangesAsync(IMiddlewareContext context, Func<IServiceProvider, Task> fillData)
        {
            using var scope = ServiceProvider.CreateScope();
            var dataContext = scope.ServiceProvider.GetRequiredService<IDataContext>();
            await fillData(scope.ServiceProvider);
            var scopedContext = new MutationContext(context.User, context.UserData, dataContext, context.CancellationToken);
            await dataContext.SaveChangesAsync(scope.ServiceProvider, scopedContext);
        }

        public Task SaveScopedChangesAsync(IMiddlewareContext context, Func<IDataContext, Task> fillData)
            => SaveScopedChangesAsync(context, provider => fillData(provider.GetRequiredService<IDataContext>()));
    }
}
