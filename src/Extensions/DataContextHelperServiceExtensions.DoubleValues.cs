using System;
using System.Threading.Tasks;
using Briraria.Platform.AppCache;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using LinqKit;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Metadata;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static partial class DataContextHelperServiceExtensions
    {
        /// <summary>
        /// Возвращает значение true, если сущность уже содержит веденные пользователем атрибуты.
        /// </summary>
        /// <param name="dbHelper">Хелпер доступа к данным.</param>
        /// <param name="entityEntry">Сущность.</param>
        /// <param name="cancellationToken">Токен отмены запроса к данным.</param>
        /// <param name="columns">Название обязательных полей должно совпадать с названием атрибутов сущности.</param>
        /// <returns>Найден ли атрибут с таким же значением</returns>
        public static async Task<bool> EntityHasDoubleValueAsync<T>(this DataContextHelperService dbHelper, EntityEntry entityEntry, CancellationToken cancellationToken, params string[] columns) where T : class, IKeyedEntity
        {
            return await dbHelper.EntityHasDoubleValueAsync(entityEntry, dbHelper.DataContext.AsQueryable<T>(), cancellationToken, columns);
        }

        /// <summary>
        /// Возвращает значение true, если сущность уже содержит веденные пользователем атрибуты.
        /// </summary>
        /// <param name="dbHelper">Хелпер доступа к данным.</param>
        /// <param name="entityEntry">Сущность.</param>
        /// <param name="cancellationToken">Токен отмены запроса к данным.</param>
        /// <param name="columns">Наборы полей, названия которых должны совпадать с названием атрибутов сущности.</param>
        /// <returns>Найден ли атрибут с таким же значением</returns>
        public static async Task<bool> EntityHasDoubleValueAsync<T>(this DataContextHelperService dbHelper, EntityEntry entityEntry, CancellationToken cancellationToken, params string[][] columns) where T : class, IKeyedEntity
        {
            return await dbHelper.EntityHasDoubleValueAsync(entityEntry, dbHelper.DataContext.AsQueryable<T>(), cancellationToken, columns);
        }

        /// <summary>
        /// Возвращает значение true, если сущность уже содержит веденные пользователем атрибуты с учетом регистра.
        /// </summary>
        /// <param name="dbHelper">Хелпер доступа к данным.</param>
        /// <param name="entityEntry">Сущность.</param>
        /// <param name="cancellationToken">Токен отмены запроса к данным.</param>
        /// <param name="columns">Название обязательных полей должно совпадать с названием атрибутов сущности.</param>
        /// <returns>Найден ли атрибут с таким же значением</returns>
        public static async Task<bool> EntityHasDoubleValueCaseInsensitiveAsync<T>(this DataContextHelperService dbHelper, EntityEntry entityEntry, CancellationToken cancellationToken, params string[] columns) where T : class, IKeyedEntity
        {
            return await dbHelper.EntityHasDoubleValueCaseInsensitiveAsync(entityEntry, dbHelper.DataContext.AsQueryable<T>(), cancellationToken, columns);
        }


        /// <summary>
        /// Возвращает значение true, если сущность уже содержит веденные пользователем атрибуты.
        /// </summary>
        /// <param name="dbHelper">Хелпер доступа к данным.</param>
        /// <param name="entityEntry">Сущность.</param>
        /// <param name="query">Запрос по сущности.</param>
        /// <param name="cancellationToken">Токен отмены запроса к данным.</param>
        /// <param name="columns">Название обязательных полей должно совпадать с названием атрибутов сущности.</param>
        /// <returns>Найден ли атрибут с таким же значением</returns>
        public static async Task<bool> EntityHasDoubleValueAsync(this DataContextHelperService dbHelper, EntityEntry entityEntry, IQueryable<IKeyedEntity> query, CancellationToken cancellationToken, params string[] columns)
        {
            // Plain column names are wrapped as tuples that read the value from the entity under
            // the same name for both the query and tracked entities.
            IEnumerable<(string Field, string ParamName, bool UseField, object Value)> newColumns = columns.Select(field => (Field: field, ParamName: field, UseField: true, Value: (object)null));
            return await dbHelper.EntityHasDoubleValueAsync(entityEntry, query, newColumns, cancellationToken, false);
        }

        /// <summary>
        /// Возвращает значение true, если сущность уже содержит веденные пользователем атрибуты.
        /// Each set names one column: the column first, then the references that hold it, read when
        /// the column is still empty (for example { "IsnDossier", "Dossier" }: the dossier's key, or
        /// the key of the dossier the entity refers to when it is saved with it).
        /// </summary>
        /// <param name="dbHelper">Хелпер доступа к данным.</param>
        /// <param name="entityEntry">Сущность.</param>
        /// <param name="query">Запрос по сущности.</param>
        /// <param name="cancellationToken">Токен отмены запроса к данным.</param>
        /// <param name="columns">Наборы полей, названия которых должны совпадать с названием атрибутов сущности.</param>
        /// <returns>Найден ли атрибут с таким же значением</returns>
        public static async Task<bool> EntityHasDoubleValueAsync(this DataContextHelperService dbHelper, EntityEntry entityEntry, IQueryable<IKeyedEntity> query, CancellationToken cancellationToken, params string[][] columns)
        {
            return await dbHelper.EntityHasDoubleValueAsync(entityEntry, query, ColumnsOf((IKeyedEntity)entityEntry.Entity, columns), cancellationToken, false);
        }

        /// <summary>
        /// The compared columns of the sets: each set gives its first name and the value of the
        /// entity under it, or, when that is empty, the key of the first entity that one of the
        /// other names refers to.
        /// </summary>
        internal static IEnumerable<(string Field, string ParamName, bool UseField, object Value)> ColumnsOf(IKeyedEntity entity, string[][] columns)
        {
            foreach (var names in columns)
            {
                var value = entity[names[0]];
                foreach (var reference in names.Skip(1))
                {
                    if (value != null)
                        break;
                    if (entity[reference] is IKeyedEntity { KeyValues: [var key] })
                        value = key;
                }
                yield return (Field: names[0], ParamName: names[0], UseField: false, Value: value);
            }
        }

        /// <summary>
        /// Возвращает значение true, если сущность уже содержит веденные пользователем атрибуты с учетом регистра.
        /// </summary>
        /// <param name="dbHelper">Хелпер доступа к данным.</param>
        /// <param name="entityEntry">Сущность.</param>
        /// <param name="query">Запрос по сущности.</param>
        /// <param name="cancellationToken">Токен отмены запроса к данным.</param>
        /// <param name="columns">Название обязательных полей должно совпадать с названием атрибутов сущности.</param>
        /// <returns>Найден ли атрибут с таким же значением</returns>
        public static async Task<bool> EntityHasDoubleValueCaseInsensitiveAsync(this DataContextHelperService dbHelper, EntityEntry entityEntry, IQueryable<IKeyedEntity> query, CancellationToken cancellationToken, params string[] columns)
        {
            // Same wrapping as the case-sensitive overload; only the flag passed on differs.
            IEnumerable<(string Field, string ParamName, bool UseField, object Value)> newColumns = columns.Select(field => (Field: field, ParamName: field, UseField: true, Value: (object)null));

            return await dbHelper.EntityHasDoubleValueAsync(entityEntry, query, newColumns, cancellationToken, true);
        }

        /// <summary>
        /// Возвращает значение true, если сущность уже содержит веденные пользователем атрибуты.
        /// </summary>
        /// <param name="dbHelper">Хелпер доступа к данным.</param>
        /// <param name="entityEntry">Сущность.</param>
        /// <param name="query">Запрос по сущности.</param>
        /// <param name="columns">Название обязательных полей должно совпадать с названием атрибутов сущности.</param>
        /// <param name="cancellationToken">Токен отмены запроса к данным.</param>
        /// <returns>Найден ли атрибут с таким же значением</returns>
        public static async Task<bool> EntityHasDoubleValueAsync(this DataContextHelperService dbHelper, EntityEntry entityEntry, IQueryable<IKeyedEntity> query, IEnumerable<(string Field, string ParamName, bool UseField, object Value)> columns, CancellationToken cancellationToken)
        {
            return await dbHelper.EntityHasDoubleValueAsync(entityEntry, query, columns, cancellationToken, false);
        }

        /// <summary>
        /// Возвращает значение true, если сущность уже содержит веденные пользователем атрибуты с учетом регистра.
        /// </summary>
        /// <param name="dbHelper">Хелпер доступа к данным.</param>
        /// <param name="entityEntry">Сущность.</param>
        /// <param name="query">Запрос по сущности.</param>
        /// <param name="columns">Название обязательных полей должно совпадать с названием атрибутов сущности.</param>
        /// <param name="cancellationToken">Токен отмены запроса к данным.</param>
        /// <returns>Найден ли атрибут с таким же значением</returns>
        public static async Task<bool> EntityHasDoubleValueCaseInsensitiveAsync(this DataContextHelperService dbHelper, EntityEntry entityEntry, IQueryable<IKeyedEntity> query, IEnumerable<(string Field, string ParamName, bool UseField, object Value)> columns, CancellationToken cancellationToken)
        {
            return await dbHelper.EntityHasDoubleValueAsync(entityEntry, query, columns, cancellationToken, true);
        }

        /// <summary>
        /// Core duplicate check: true when another pending session entity, or a stored row not
        /// pending deletion, holds the same values in every listed column. The column tuples are
        /// ANDed; with an empty column list, any other non-deleted tracked entity of the type
        /// counts as a duplicate.
        /// </summary>
        public static async Task<bool> EntityHasDoubleValueAsync(this DataContextHelperService dbHelper, EntityEntry entityEntry, IQueryable<IKeyedEntity> query, IEnumerable<(string Field, string ParamName, bool UseField, object Value)> columns, CancellationToken cancellationToken, bool caseInsensitive)
        {
            var entity = (IKeyedEntity)entityEntry.Entity;
            var ifInterface = entity.GetDataContextMainInterface();
            // Every tracked entity of the same main interface except the one being checked and
            // those being deleted; despite the name this includes modified and unchanged entries,
            // not only added ones.
            var addedEntities = dbHelper.DataContext.ChangeTracker.Get(ifInterface, p => p.State != EntityState.Deleted).Where(p => !Equals(p, entity));
            // Entities pending deletion; a match among them suppresses the database check below.
            var changedEntities = dbHelper.DataContext.ChangeTracker.Get(ifInterface, p => p.State == EntityState.Deleted);

            var changedEntitiesCollection = addedEntities.Where(p => dbHelper.DataContext.Entry(p).State == EntityState.Modified);
            var dbModel = await dbHelper.GetDbModelAsync(cancellationToken);
            // Both the exclusions above and below rely on the primary key, so a type without one
            // cannot be checked.
            if(!dbModel.TryGetPrimaryKey(ifInterface, out var primaryKey))
            {
                throw new InvalidOperationException(string.Format(SystemErrors.PRIMARY_KEY_NOT_FOUND, ifInterface.FullName));
            }

            if (changedEntitiesCollection.Any())
            {
                // Tracked modified entities are excluded from the database query by primary key,
                // because their stored values may be stale; they are compared through their
                // in-memory state in addedEntities instead.
                query = query.Where(changedEntitiesCollection, p => e => p[primaryKey] != e[primaryKey]);
            }

            foreach (var (param, paramObj, useField, value) in columns)
            {
                // With useField the compared value is read from the checked entity under the Field
                // name; otherwise the fixed Value from the tuple is used.
                var val = useField ? entity[param] : value;
                Expression<Func<IKeyedEntity, bool>> searchExpr;
                Func<IKeyedEntity, bool> searchEnumerableExpr;

                // Only string values get upper-cased comparison; other types and null fall back to
                // plain equality even when caseInsensitive is set.
                if (caseInsensitive && val is string v)
                {
                    // Both sides are upper-cased so the comparison translates to the database
                    // query; the in-memory variant below treats a null stored string as no match.
                    searchExpr = p => ((string)p[param]).ToUpper() == v.ToUpper();
                    searchEnumerableExpr = p => ((string)p[param])?.ToUpper() == v.ToUpper();
                }
                else
                {
                    // The expression form uses the indexer's operator so it can be translated for
                    // the database, while the in-memory form uses Equals to compare boxed values
                    // by value rather than by reference.
                    searchExpr = p => p[param] == val;
                    searchEnumerableExpr = p => Equals(p[param], val);
                }

                if (useField)
                {
                    // For tracked entities the match is by ParamName, which may differ from Field,
                    // and is always exact, ignoring caseInsensitive.
                    addedEntities = addedEntities.Where(p => Equals(p[paramObj], val));
                }
                else
                {
                    addedEntities = addedEntities.Where(searchEnumerableExpr);
                }

                query = query.Where(searchExpr);
                changedEntities = changedEntities.Where(searchEnumerableExpr);
            }

            if (entityEntry.State == EntityState.Modified)
            {
                // A modified entity already exists in the database and would otherwise match its
                // own stored row.
                query = query.Where(p => p[primaryKey] != entity[primaryKey]);
            }

            var addedAny = addedEntities.Any();
            // A pending match wins outright. The database is asked only when no entity marked for
            // deletion also matches, so freeing a value by deleting its current holder in the same
            // session does not report a duplicate.
            return addedAny || (!changedEntities.Any() && await query.AnyAsync(cancellationToken));
        }

        /// <summary>
        /// Возвращает уникальный комментарий (доп. информация) для задачи.
        /// </summary>
        public static async Task<(long? objId, long? objTypeId, string comment)> GetTaskCommentAsync<T>(this DataContextHelperService dch, T entity, CancellationToken ct) where T : IKeyedEntity
        {
            // Returns 7 as the object type for every entity; when no PrjRc reference is found the
            // id and comment are null.
            var prj = await dch.GetEntityFromReferenceAsync<IPrjRc>("PrjRc", entity, ct, CacheUse.Normal);
            string message = null;

            if (prj != null)
            {
                // docgroup is used without a null check, so the due document group must resolve.
                var docgroup = await dch.DocgroupCachingService.GetDocgroupAsync(prj.DueDocgroup, ct);
                // Comment text: free number, date as dd.MM.yyyy, version and the classifier name
                // of the due document group, e.g. 15, 03.04.2024, 2, name.
                message = string.Format(ExtProtMessages.EXTPROT_2, prj.FreeNum, prj.PrjDate.ToString("dd.MM.yyyy"), prj.PrjVersion.ToString(), docgroup.DocgroupCl.ClassifName);
            }
            return (prj?.IsnPrj, 7L, message);
        }

        /// <summary>
        /// Возвращает коллекцию дочерних объектов, заданную выражением.
        /// </summary>
        /// <param name="dbHelper">Хелпер доступа к данным.</param>
        /// <param name="parentObj">Родительский объект.</param>
        /// <param name="ex">Выражение, указывающее коллекцию родительского объекта.</param>
        /// <param name="writeSingleObjectToCache">Записывать ли отдельные объекты в кэш.</param>
        /// <param name="cancellationToken">Токен отмены запроса к данным.</param>
        /// <param name="cacheUse">Режим использования кэша.</param>
        public static async Task<IEnumerable<T2>> GetCollectionAsync<T1, T2>(this DataContextHelperService dbHelper, T1 parentObj, Expression<Func<T1, IEnumerable<T2>>> ex, bool writeSingleObjectToCache, CancellationToken cancellationToken, CacheUse cacheUse) where T1 : class, IKeyedEntity where T2 : class, IKeyedEntity
        {
            var dbModel = await dbHelper.GetDbModelAsync(cancellationToken);
            // The expression must be a direct member access such as p => p.Children; any other
            // body fails this cast.
            var collectionName = ((MemberExpression)ex.Body).Member.Name;

            // The collection name is mapped to the child's parent navigation name, which then
            // selects the foreign key used to load the children.
            if (!dbModel.TryGetParentObjectNameByCollectionName(typeof(T2), typeof(T1), collectionName, out var parentObjectName))
            {
                throw new InvalidOperationException(string.Format(SystemErrors.FOREIGN_KEY_PARENT_NOT_FOUND, typeof(T2).FullName, typeof(T1).FullName, collectionName));
            }

            if (!dbModel.TryGetForeignKey(typeof(T2), typeof(T1), parentObjectName, out var foreignKey))
            {
                throw new InvalidOperationException(string.Format(SystemErrors.FOREIGN_KEY_NOT_FOUND, typeof(T1).FullName, parentObjectName));
            }

            return await dbHelper.GetCollectionAsync<T2>(foreignKey.Item1, parentObjectName, foreignKey.Item2, parentObj, collectionName, writeSingleObjectToCache, cancellationToken, cacheUse, null, null);
        }

        public static Task<IEnumerable<T2>> GetCollectionAsync<T1, T2>(this DataContextHelperService dbHelper, T1 parentObj, Expression<Func<T1, IEnumerable<T2>>> ex, CancellationToken cancellationToken = default, bool writeSingleObjectToCache = false, CacheUse cacheUse = CacheUse.Normal) where T1 : class, IKeyedEntity where T2 : class, IKeyedEntity
            => dbHelper.GetCollectionAsync(parentObj, ex, writeSingleObjectToCache, cancellationToken, cacheUse);

        /// <summary>
        /// Получить срок исполнения задачи меньше даты отсылки задачи
        /// </summary>
        /// <param name="dueDocgroup">Вид документа</param>
        /// <param name="cancellationToken">Токен отмены операций.</param>
        /// <param name="sourceDate">Дата отсылки задачи</param>
        public static async Task<DateTime?> GetDueDuedateLessSourceDate(this DataContextHelperService dbHelper, string dueDocgroup, CancellationToken cancellationToken, DateTime sourceDate)
        {
            // Without a document group there is no calendar to read the duration from, so no date
            // is produced.
            if (dueDocgroup == null)
                return null;

            var docDefaultValues = await dbHelper.DocgroupCachingService.GetDocgroupAsync(dueDocgroup, cancellationToken);
            Calendar curCalendar = await dbHelper.MetadataCachingService.GetCalendarAsync(docDefaultValues.CardKind.IdFdocGroup, cancellationToken);

            DateTime dueDate = sourceDate;
            // DueDuration is treated as hours: a source date of 10:00 with a duration of 48 gives
            // 10:00 two days later, without regard to working days.
            dueDate = dueDate.AddHours(curCalendar.DueDuration);
            return dueDate;
        }
    }
}
