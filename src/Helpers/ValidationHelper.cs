using System;
using System.Linq;

using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Helpers
{
    /// <summary>
    /// Класс для проверки объектов базы данных, на соответствие логике формирования.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// Проверка свойства объекта базы данных: 
        /// Если свойство обязательно, но не установлено - сообщение об ошибке.
        /// Если свойство установлено, но отсутствует в списке разрешенных - сообщение об ошибке.
        /// </summary>
        public static void ValidateValueRequiredAndExistsByKind<TKey1, TKey2>(
            TKey1 value,
            bool isRequired,
            bool zeroIsValue,
            TKey2 kind,
            Func<string> columnNameRes,
            Func<string> tableNameRes,
            params TKey2[] allowedKinds)
        {
            // если обязательное поле не заполнено
            if (value == null || value.Equals(string.Empty) || !zeroIsValue && value.Equals(0L))
            {
                // если поле не обязательно - выходим
                if (!isRequired)
                {
                    // An empty optional value passes whatever its kind, so the allowed-kinds list
                    // is only consulted for filled values or required ones.
                    return;
                }

                // сообщение о том, что поле обязательно
                if (allowedKinds.Any(k => Equals(kind, k)))
                {
                    // A required but empty value is reported only when the kind is in the allowed
                    // list; for any other kind the emptiness is accepted without error.
                    throw new InvalidOperationException(
                        string.Format(SystemErrors.COLUMN_NOT_FILLED, columnNameRes(), tableNameRes()));
                }
            }
            else
            {
                // если поле заполнено, но оно ему недопустимо
                if (!allowedKinds.Any(k => Equals(kind, k)))
                {
                    // A filled value whose kind is not in the allowed list is rejected, so
                    // allowedKinds doubles as the set of kinds that may carry this column at all.
                    // With an empty allowedKinds array every filled value throws.
                    throw new InvalidOperationException(string.Format(
                        SystemErrors.COLUMN_FILLED_INVALID, columnNameRes(), tableNameRes()));
                }
            }
        }

        /// <summary>
        /// Проверка свойства объекта базы данных, что значение пустое либо совпадает с одним из пустых значений.
        /// </summary>
        public static void ValidateValueIsEmpty<TKey>(TKey value, Func<string> columnNameRes, Func<string> tableNameRes, params TKey[] emptyValues)
        {
            // проверяем, что заполненное значение не совпадает ни с одним из пустых значений
            if (value != null && !value.Equals(string.Empty) && !emptyValues.Any(key => value.Equals(key)))
            {
                // если так - выбрасываем исключение
                throw new InvalidOperationException(string.Format(
                    SystemErrors.COLUMN_FILLED_INVALID, columnNameRes(), tableNameRes()));
            }
        }

        /// <summary>
        /// Проверка свойства объекта базы данных, что значение не содержит ни одного из недопустимых значений.
        /// </summary>
        public static void ValidateValueRequired<TKey>(TKey value, Func<string> columnNameRes, Func<string> tableNameRes, params TKey[] emptyValues)
        {
            // если выполняется хоть одно из условий для того, что значение считается пустым
            if (value is string s && string.IsNullOrWhiteSpace(s) || value == null || emptyValues.NullableAny(e => value.Equals(e)))
            {
                // выбрасываем исключение
                throw new InvalidOperationException(string.Format(
                    SystemErrors.COLUMN_NOT_FILLED, columnNameRes(), tableNameRes()));
            }
        }

        /// <summary>
        /// Проверка свойства объекта базы данных, что значение не содержит ни одного из недопустимых значений.
        /// </summary>
        public static void ValidateValueRequired<TKey, TProperty>(TKey value, TProperty property, Func<string> columnNameRes, Func<string> tableNameRes, params TKey[] emptyValues)
        {
            // A set related property counts as filling the column, so the value itself is not
            // checked. For example, a zero key with an attached navigation object passes.
            if (property != null)
            {
                return;
            }

            // Whitespace-only strings, null and any listed empty marker all count as not filled
            // here.
            ValidateValueRequired(value, columnNameRes, tableNameRes, emptyValues);
        }

        /// <summary>
        /// Проверка свойства объекта базы данных, что значение не будет изменено.
        /// </summary>
        public static void ValidateValueNotChanged(
            EntityEntry entityEntry, string columnName, Func<string> columnNameRes, Func<string> tableNameRes, bool checkDeleted = false)
        {
            // Only modified entries, and deleted ones when checkDeleted is true, are checked;
            // added entries may set the column freely.
            if (entityEntry.State == EntityState.Modified || (checkDeleted && entityEntry.State == EntityState.Deleted))
            {
                if (entityEntry.AnyFieldsChanged(columnName))
                {
                    // выбрасываем исключение
                    throw new InvalidOperationException(string.Format(
                        SystemErrors.COLUMN_CHANGE, columnNameRes(), tableNameRes()));
                }
            }
        }

        /// <summary>
        /// Проверка свойства на наличие у него времени.
        /// </summary>
        public static void ValidateDateHasNoTime(DateTime? value, Func<string> columnNameRes)
        {
            // проверяем, что дата
            if (value.HasValue)
            {
                // и не имеет времени, то есть, 0
                if (value.Value.TimeOfDay != TimeSpan.Zero)
                {
                    // выбрасываем исключение
                    throw new InvalidOperationException(string.Format(
                        SystemErrors.DATE_COLUMN_HAS_TIME, columnNameRes()));
                }
            }
        }

        /// <summary>
        /// Проверяет, что значение объекта является допустимым для данного типа перечисления.
        /// </summary>
        public static void ValidateValueEnum<TKey>(TKey value, Func<string> columnNameRes, Func<string> tableNameRes, params TKey[] allowed)
        {
            // Null means the column is not set and is accepted; only a set value must match one of
            // the allowed values.
            if (value == null)
            {
                return;
            }

            for (var i = 0; i < allowed.Length; i++)
            {
                if (value.Equals(allowed[i]))
                {
                    return;
                }
            }

            // Reached when nothing in allowed matches, including when allowed is empty, so an
            // empty list rejects every non-null value.
            throw new InvalidOperationException(string.Format(
                SystemErrors.COLUMN_INVALID, columnNameRes(), tableNameRes()));
        }

        /// <summary>
        /// Проверяет, что значение объекта является допустимым для данного типа перечисления.
        /// </summary>
        public static void ValidateValueEnum(EntityEntry entityEntry, string columnName, Func<string> columnNameRes, Func<string> tableNameRes)
        {
            // Unchanged columns of existing rows are skipped, so stored out-of-range values are
            // not re-reported on unrelated edits.
            if (!entityEntry.IsAddedOrAnyFieldsChanged(columnName))
            {
                return;
            }

            // The entity must implement IKeyedEntity and expose the column through its indexer;
            // any other entity fails on this cast.
            var ed = (IKeyedEntity) entityEntry.Entity;
            var value = ed[columnName];
            if (value == null)
            {
                return;
            }

            // GetProperty returns null for an unknown column name, which makes this line throw
            // instead of reporting a validation error.
            var type = ed.GetType().GetProperty(columnName).PropertyType;
            // Nullable enum columns are unwrapped to their enum type so that IsEnumDefined can
            // test them.
            if (!type.IsEnum && type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Nullable<>)))
            {
                type = Nullable.GetUnderlyingType(type);
            }
            if (!type.IsEnum)
            {
                // This message is not localized because it signals a wrong call rather than bad
                // user data.
                throw new InvalidOperationException(columnName + " is not enum.");
            }

            // IsEnumDefined accepts only declared members, so combined flag values that are not
            // declared themselves are rejected.
            if (!type.IsEnumDefined(value))
            {
                throw new InvalidOperationException(string.Format(
                    SystemErrors.COLUMN_INVALID, columnNameRes(), tableNameRes()));
            }
        }
    }
}
