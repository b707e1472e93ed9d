using System.Data.Common;
using System.Linq.Expressions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    /// <summary>
    /// The data context, query and value helpers that the project draft's logic calls.
    /// </summary>
    public static class PrjRcLogicExtensions
    {
        /// <summary>
        /// The tracked entities of the type that are not deleted.
        /// </summary>
        public static IEnumerable<T> GetLocal<T>(this IDataContext dataContext) where T : class
            => dataContext.ChangeTracker.Entries().Where(e => e.State != EntityState.Deleted && e.State != EntityState.Detached)
                .Select(e => e.Entity).OfType<T>();

        /// <summary>
        /// A new, untracked entity of the type that holds only its key (the values in the key's
        /// order).
        /// </summary>
        public static T CreatePrimaryKey<T>(this IDataContext dataContext, params object[] keyValues) where T : class, IKeyedEntity
        {
            var entity = (T)dataContext.Create(typeof(T));
            var key = dataContext.Model.FindEntityType(entity.GetType())!.FindPrimaryKey()!;
            for (var i = 0; i < key.Properties.Count; i++)
                key.Properties[i].PropertyInfo!.SetValue(entity, keyValues[i]);
            return entity;
        }

        /// <summary>
        /// A command parameter of the database holding the value (its name is given when the
        /// command is made).
        /// </summary>
        public static DbParameter CreateParameter(this IDataContext dataContext, object value)
        {
            using var command = dataContext.Database.GetDbConnection().CreateCommand();
            var parameter = command.CreateParameter();
            parameter.Value = value ?? DBNull.Value;
            return parameter;
        }

        /// <summary>
        /// The rows that the SQL reads, each as a T whose properties take the columns of the same
        /// name (case and underscores left aside). The SQL's values are parameters: a value that
        /// is a parameter is passed as it is, any other as a new one.
        /// </summary>
        public static async Task<IEnumerable<T>> QueryAsync<T>(this DbConnection connection, FormattableString sql, CancellationToken cancellationToken = default)
            where T : new()
        {
            if (connection.State != System.Data.ConnectionState.Open)
                await connection.OpenAsync(cancellationToken);
            await using var command = connection.CreateCommand();
            var names = new object[sql.ArgumentCount];
            for (var i = 0; i < sql.ArgumentCount; i++)
            {
                var argument = sql.GetArgument(i);
                var parameter = argument as DbParameter ?? command.CreateParameter();
                if (argument is not DbParameter)
                    parameter.Value = argument ?? DBNull.Value;
                parameter.ParameterName = $"p{i}";
                command.Parameters.Add(parameter);
                names[i] = $"@p{i}";
            }
            command.CommandText = string.Format(sql.Format, names);

            static string Plain(string name) => name.Replace("_", string.Empty).ToUpperInvariant();
            var properties = typeof(T).GetProperties().ToDictionary(p => Plain(p.Name));
            var result = new List<T>();
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                var row = new T();
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    if (reader.IsDBNull(i) || !properties.TryGetValue(Plain(reader.GetName(i)), out var property))
                        continue;
                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(row, Convert.ChangeType(reader.GetValue(i), type));
                }
                result.Add(row);
            }
            return result;
        }

        public static string StringJoin(this IEnumerable<string> values, string separator) => string.Join(separator, values);

        /// <summary>
        /// Whether the text holds the phrase, case left aside.
        /// </summary>
        public static bool HasPhraseIgnoreCase(this string text, string phrase)
            => text != null && phrase != null && text.Contains(phrase, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The id under which the draft's texts are kept (in the text storage): "PRJ#" and its key.
        /// </summary>
        public static string GetGlobalContentId(this IPrjRc prjRc) => $"PRJ#{prjRc.IsnPrj}";

        /// <summary>
        /// Whether the draft's batch holds other drafts (versions) than it.
        /// </summary>
        public static bool HasOtherVersions(this IPrjRc prjRc, IDataContext dataContext)
            => dataContext.PrjRcs.Any(p => p.IsnPrjBatch == prjRc.IsnPrjBatch && p.IsnPrj != prjRc.IsnPrj);

        /// <summary>
        /// Loads the navigation that the expression reads (p => p.Items.First() loads Items) when it
        /// is not loaded yet.
        /// </summary>
        public static void EnsureEntityLoaded<T, TResult>(this T entity, Expression<Func<T, TResult>> expression, IDataContext dataContext)
            where T : class
        {
            var body = expression.Body;
            while (body is MethodCallExpression call)
                body = call.Object ?? call.Arguments[0];
            if (body is not MemberExpression member)
                throw new ArgumentException(expression.ToString(), nameof(expression));
            var navigation = dataContext.Entry(entity).Navigation(member.Member.Name);
            if (!navigation.IsLoaded)
                navigation.Load();
        }

        /// <summary>
        /// The docgroup's own values of an attribute (its addition row) over the attribute's: a
        /// default value that the addition gives replaces the attribute's.
        /// </summary>
        public static void SetAdditionalValuesToEntity(this IArDocgroup arDocgroup, IDocgroupClAddition addition)
        {
            if (addition != null && !string.IsNullOrEmpty(addition.DefValue))
                arDocgroup.DefValue = addition.DefValue;
        }
    }
}
