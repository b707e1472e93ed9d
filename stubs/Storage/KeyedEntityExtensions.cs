// Stand-in for the host platform's entity extensions (Briraria.Platform.Storage).
using System.Linq.Expressions;

namespace Briraria.Platform.Storage;

public static class KeyedEntityExtensions
{
    /// <summary>
    /// The model's interface of an entity: IX for the class X, else the entity interface that it
    /// implements.
    /// </summary>
    public static Type GetMainInterface(this IKeyedEntity entity)
        => entity.GetType().GetInterface("I" + entity.GetType().Name)
            ?? entity.GetType().GetInterfaces().First(i => i != typeof(IKeyedEntity) && typeof(IKeyedEntity).IsAssignableFrom(i));

    /// <summary>
    /// Whether the property was set during this operation.
    /// </summary>
    public static bool IsModified<T, TValue>(this T entity, Expression<Func<T, TValue>> property) where T : IKeyedEntity
        => ((KeyedEntity)(IKeyedEntity)entity).IsModified(((MemberExpression)property.Body).Member.Name);

    /// <summary>
    /// The value of the named property, as the indexer reads it.
    /// </summary>
    public static object get___Item(this IKeyedEntity entity, string propertyName)
        => entity[propertyName];
}
