using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Platform.Storage;

using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Helpers
{
    /// <summary>
    /// Класс для проверки объектов базы данных, на соответствие логике формирования.
    /// </summary>
    public static class ValidationHelper<TRW>
        where TRW : class, IResourceManagerWrapper, new()
    {
        /// <summary>
        /// Проверка свойства объекта базы данных:
        ///     Если свойство обязательно, но не установлено - сообщение об ошибке.
        ///     Если свойство установлено, но отсутствует в списке разрешенных - сообщение об ошибке.
        /// </summary>
        public static void ValidateValueRequiredAndExistsByKind<T, TKey1, TKey2>(
            TKey1 value,
            string columnName,
            bool isRequired,
            bool zeroIsValue,
            TKey2 kind,
            params TKey2[] allowedKinds)
            where T : class, IKeyedEntity
        {
            // The resource lookups are passed as lambdas, so localized names are only resolved
            // when an error is actually raised.
            ValidationHelper.ValidateValueRequiredAndExistsByKind(value, isRequired, zeroIsValue, kind,
                () => ResourceHelper<TRW>.GetResource<T>(columnName),
                () => ResourceHelper<TRW>.GetResource<T>(),
                allowedKinds);
        }

        /// <summary>
        /// Проверка свойства объекта базы данных, что значение не содержит ни одного из недопустимых значений.
        /// </summary>
        public static void ValidateValueRequired<TKey>(TKey value, string columnName, string typeName, params TKey[] emptyValues)
        {
            // typeName is used both as the table resource key and as the prefix of the column
            // resource key.
            ValidationHelper.ValidateValueRequired(value,
                () => ResourceHelper<TRW>.GetResource(typeName, columnName), () => ResourceHelper<TRW>.GetResource(typeName), emptyValues);
        }

        /// <summary>
        /// Проверка свойства объекта базы данных, что значение не содержит ни одного из недопустимых значений.
        /// </summary>
        public static void ValidateValueRequired<TKey, TProperty>(TKey value, TProperty property, string columnName, string typeName, params TKey[] emptyValues)
        {
            // Same resource keys as the overload without a related property.
            ValidationHelper.ValidateValueRequired(value, property,
                () => ResourceHelper<TRW>.GetResource(typeName, columnName), () => ResourceHelper<TRW>.GetResource(typeName), emptyValues);
        }

        /// <summary>
        /// Проверка свойства объекта базы данных, что значение не содержит ни одного из недопустимых значений.
        /// </summary>
        public static void ValidateValueRequired<T, TKey>(TKey value, string columnName, params TKey[] emptyValues)
            where T : class, IKeyedEntity
        {
            // The first character of the type name is dropped to form the resource key, for
            // example "IDocument" becomes "Document". This assumes T is an interface whose name
            // starts with one prefix letter.
            var typeName = typeof(T).Name;
            // A one-character name yields an empty key and an empty name makes Substring throw.
            typeName = typeName.Substring(1, typeName.Length - 1);
            ValidateValueRequired(value, columnName, typeName, emptyValues);
        }

        /// <summary>
        /// Проверка свойства объекта базы данных, что значение не содержит ни одного из недопустимых значений.
        /// </summary>
        public static void ValidateValueRequired<TKey>(Type type, TKey value, string columnName, params TKey[] emptyValues)
        {
            // Same one-character trim as the generic overloads, applied to a runtime Type.
            var typeName = type.Name;
            typeName = typeName.Substring(1, typeName.Length - 1);
            ValidateValueRequired(value, columnName, typeName, emptyValues);
        }

        /// <summary>
        /// Проверка свойства объекта базы данных, что значение не содержит ни одного из недопустимых значений.
        /// </summary>
        public static void ValidateValueRequired<T, TKey, TProperty>(TKey value, TProperty property, string columnName, params TKey[] emptyValues)
            where T : class, IKeyedEntity
        {
            // Key derivation matches the generic ValidateValueRequired overload.
            var typeName = typeof(T).Name;
            typeName = typeName.Substring(1, typeName.Length - 1);
            ValidateValueRequired(value, property, columnName, typeName, emptyValues);
        }

        /// <summary>
        /// The required check of a column of the entity: the entity only names the table (its main
        /// data-context interface), the value is the column's. No empty markers are taken, so that
        /// this form is chosen over the (value, column, type name) one for text columns.
        /// </summary>
        public static void ValidateValueRequired<T, TKey>(T entity, TKey value, string columnName)
            where T : class, IKeyedEntity
        {
            ValidateValueRequired(entity.GetDataContextMainInterface(), value, columnName);
        }

        /// <summary>
        /// Проверка свойства объекта базы данных, что значение пустое либо совпадает с одним из пустых значений.
        /// </summary>
        public static void ValidateValueIsEmpty<TKey>(TKey value, string columnName, string typeName, params TKey[] emptyValues)
        {
            ValidationHelper.ValidateValueIsEmpty(value,
                () => ResourceHelper<TRW>.GetResource(typeName, columnName), () => ResourceHelper<TRW>.GetResource(typeName), emptyValues);
        }

        /// <summary>
        /// Проверка свойства объекта базы данных, что значение пустое либо совпадает с одним из пустых значений.
        /// </summary>
        public static void ValidateValueIsEmpty<T, TKey>(TKey value, string columnName, params TKey[] emptyValues)
            where T : class, IKeyedEntity
        {
            // Key derivation matches the other interface-based overloads.
            var typeName = typeof(T).Name;
            typeName = typeName.Substring(1, typeName.Length - 1);
            ValidateValueIsEmpty(value, columnName, typeName, emptyValues);
        }

        /// <summary>
        /// The empty check of a column of the entity: the entity only names the table (its main
        /// data-context interface), the value is the column's.
        /// </summary>
        public static void ValidateValueIsEmpty<T, TKey>(T entity, TKey value, string columnName)
            where T : class, IKeyedEntity
        {
            var typeName = entity.GetDataContextMainInterface().Name;
            typeName = typeName.Substring(1, typeName.Length - 1);
            ValidateValueIsEmpty(value, columnName, typeName);
        }

        /// <summary>
        /// Проверка свойства объекта базы данных, что значение не будет изменено.
        /// </summary>
        public static void ValidateValueNotChanged(EntityEntry entityEntry, string columnName, bool checkDeleted = false)
        {
            // The key comes from the entity's main data-context interface rather than its concrete
            // runtime class, so proxy or derived types map to the same resources.
            var typeName = entityEntry.Entity.GetDataContextMainInterface().Name;
            typeName = typeName.Substring(1, typeName.Length - 1);

            ValidationHelper.ValidateValueNotChanged(entityEntry, columnName,
                () => ResourceHelper<TRW>.GetResource(typeName, columnName), () => ResourceHelper<TRW>.GetResource(typeName),
                checkDeleted);
        }

        /// <summary>
        /// Проверка свойства на наличие у него времени.
        /// </summary>
        public static void ValidateDateHasNoTime<T>(DateTime? value, string columnName)
            where T : class, IKeyedEntity
        {
            // No table name is passed here because the date error message takes only the column
            // name.
            ValidationHelper.ValidateDateHasNoTime(value,
                () => ResourceHelper<TRW>.GetResource<T>(columnName));
        }

        /// <summary>
        /// Проверяет, что значение объекта является допустимым для данного типа перечисления.
        /// </summary>
        public static void ValidateValueEnum<TKey>(TKey value, string typeName, string columnName, params TKey[] allowed)
        {
            ValidationHelper.ValidateValueEnum(value,
                () => ResourceHelper<TRW>.GetResource(typeName, columnName), () => ResourceHelper<TRW>.GetResource(typeName), allowed);
        }

        /// <summary>
        /// Проверяет, что значение объекта является допустимым для данного типа перечисления.
        /// </summary>
        public static void ValidateValueEnum<T, TKey>(TKey value, string columnName, params TKey[] allowed)
            where T : class, IKeyedEntity
        {
            // The type name comes before the column name in this call, the reverse of the
            // ValidateValueRequired overloads.
            var typeName = typeof(T).Name;
            typeName = typeName.Substring(1, typeName.Length - 1);
            ValidateValueEnum(value, typeName, columnName, allowed);
        }

        /// <summary>
        /// Проверяет, что значение объекта является допустимым для данного типа перечисления.
        /// </summary>
        public static void ValidateValueEnum(EntityEntry entityEntry, string columnName)
        {
            // Same key derivation as ValidateValueNotChanged.
            var typeName = entityEntry.Entity.GetDataContextMainInterface().Name;
            typeName = typeName.Substring(1, typeName.Length - 1);

            ValidationHelper.ValidateValueEnum(entityEntry, columnName,
                () => ResourceHelper<TRW>.GetResource(typeName, columnName), () => ResourceHelper<TRW>.GetResource(typeName));
        }

        /// <summary>
        /// Checks that the value is filled; the message names the table and column taken from the
        /// value's expression ("userCard.Due": table UserCard, column Due).
        /// </summary>
        public static void ValidateValueRequired<TKey>(TKey value, [CallerArgumentExpression(nameof(value))] string valueExpression = null)
        {
            var (typeName, columnName) = NamesOf(valueExpression);
            ValidateValueRequired(value, columnName, typeName);
        }

        /// <summary>
        /// Checks that the value, when set, is one of the allowed ones; the names in the message come
        /// from the value's expression.
        /// </summary>
        public static void ValidateValueEnum<TKey>(TKey value, TKey[] allowed, [CallerArgumentExpression(nameof(value))] string valueExpression = null)
        {
            var (typeName, columnName) = NamesOf(valueExpression);
            ValidateValueEnum(value, typeName, columnName, allowed);
        }

        /// <summary>
        /// Checks that the value, when set, is one of the two allowed ones; the names in the message
        /// come from the value's expression.
        /// </summary>
        public static void ValidateValueEnum<TKey>(TKey value, TKey allowed1, TKey allowed2, [CallerArgumentExpression(nameof(value))] string valueExpression = null)
        {
            var (typeName, columnName) = NamesOf(valueExpression);
            ValidateValueEnum(value, typeName, columnName, allowed1, allowed2);
        }

        /// <summary>
        /// Checks that the entity's column, named by the expression (p => p.Due), is filled; the
        /// entity names the table (its main data-context interface).
        /// </summary>
        public static void ValidateValueRequired<T, TKey>(T entity, Expression<Func<T, TKey>> property, params TKey[] emptyValues)
            where T : class, IKeyedEntity
        {
            var columnName = ColumnOf(property);
            ValidateValueRequired(entity.GetDataContextMainInterface(), property.Compile()(entity), columnName, emptyValues);
        }

        /// <summary>
        /// Checks that the entity's column, named by the expression (p => p.Kind), when set, is one
        /// of the allowed values; the entity names the table (its main data-context interface).
        /// </summary>
        public static void ValidateValueEnum<T, TKey>(T entity, Expression<Func<T, TKey>> property, params TKey[] allowed)
            where T : class, IKeyedEntity
        {
            var columnName = ColumnOf(property);
            var typeName = entity.GetDataContextMainInterface().Name;
            typeName = typeName.Substring(1, typeName.Length - 1);
            ValidateValueEnum(property.Compile()(entity), typeName, columnName, allowed);
        }

        /// <summary>
        /// The name of the member that an expression such as p => p.Due (or p => (long?)p.Kind) reads.
        /// </summary>
        private static string ColumnOf<T, TKey>(Expression<Func<T, TKey>> property)
        {
            var body = property.Body;
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                body = unary.Operand;
            }

            return body is MemberExpression member
                ? member.Member.Name
                : throw new ArgumentException("The expression does not name a column: " + property, nameof(property));
        }

        /// <summary>
        /// The entity and column named by a value expression such as "(int)userDep.FuncNum!": the
        /// variable's name with a capital first letter and the last member's name.
        /// </summary>
        private static (string typeName, string columnName) NamesOf(string valueExpression)
        {
            var parts = (valueExpression ?? string.Empty).TrimEnd('!').Split('.');
            var variable = parts[0].Contains(')') ? parts[0][(parts[0].LastIndexOf(')') + 1)..] : parts[0];
            variable = variable.Trim();
            var typeName = variable.Length == 0 ? variable : char.ToUpperInvariant(variable[0]) + variable[1..];
            return (typeName, parts[^1].Trim());
        }
    }
}
