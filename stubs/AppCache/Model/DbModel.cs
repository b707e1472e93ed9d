// Stand-in for the host platform's DbModel (Briraria.Platform.AppCache.Model): tables, keys and
// columns of the data model by entity interface, read from the EF Core model.
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Briraria.Platform.AppCache.Model;

public class DbModel
{
    private readonly Dictionary<Type, IEntityType> _byInterface = new();

    public DbModel(IModel model)
    {
        foreach (var entityType in model.GetEntityTypes().Where(e => typeof(IKeyedEntity).IsAssignableFrom(e.ClrType)))
        {
            var type = entityType.ClrType;
            var mainInterface = type.GetInterface("I" + type.Name)
                ?? type.GetInterfaces().FirstOrDefault(i => i != typeof(IKeyedEntity) && typeof(IKeyedEntity).IsAssignableFrom(i));
            if (mainInterface != null)
                _byInterface[mainInterface] = entityType;
        }
    }

    public Type GetTableInterfaceByName(string tableName)
        => _byInterface.First(p => string.Equals(p.Value.GetTableName(), tableName, StringComparison.OrdinalIgnoreCase)).Key;

    public string GetTableDbNameByInterface(Type type) => Entity(type).GetTableName();

    public bool TryGetPrimaryKeys(Type type, out IList<string> keys)
    {
        keys = _byInterface.TryGetValue(type, out var entity) && entity.FindPrimaryKey() is { } key
            ? key.Properties.Select(p => p.Name).ToList()
            : null;
        return keys != null;
    }

    public bool TryGetPrimaryKey(Type type, out string key)
    {
        key = TryGetPrimaryKeys(type, out var keys) && keys.Count == 1 ? keys[0] : null;
        return key != null;
    }

    public IReadOnlyList<string> GetTableColumns(Type type) => Entity(type).GetProperties().Select(p => p.Name).ToList();

    public IReadOnlyDictionary<string, string> GetTableDbColumns(Type type)
        => Entity(type).GetProperties().ToDictionary(p => p.Name, p => p.GetColumnName());

    /// <summary>
    /// The longest value a text column takes; int.MaxValue when it has no limit.
    /// </summary>
    public int GetColumnLengthByTypeAndColumnName(Type type, string columnName)
        => Entity(type).FindProperty(columnName)?.GetMaxLength() ?? int.MaxValue;

    /// <summary>
    /// Cuts the entity's text value to the length of its column.
    /// </summary>
    public void SliceColumnLength(IKeyedEntity entity, string columnName)
    {
        var length = GetColumnLengthByTypeAndColumnName(entity.GetMainInterface(), columnName);
        if (entity[columnName] is string value && value.Length > length)
            entity[columnName] = value.Substring(0, length);
    }

    /// <summary>
    /// The first text value of the entity that is longer than its column allows.
    /// </summary>
    public (string propName, int length, int realLength)? ValidateColumnsLength(IKeyedEntity entity)
    {
        foreach (var property in Entity(entity.GetMainInterface()).GetProperties())
        {
            if (property.GetMaxLength() is { } length && entity[property.Name] is string value && value.Length > length)
                return (property.Name, length, value.Length);
        }
        return null;
    }

    /// <summary>
    /// The name of the child's reference to its parent that the parent's collection of that name
    /// pairs with (the collection's own name when the child has no such reference).
    /// </summary>
    public bool TryGetParentObjectNameByCollectionName(Type childType, Type parentType, string collectionName, out string parentObjectName)
    {
        var navigation = _byInterface.TryGetValue(parentType, out var parent) ? parent.FindNavigation(collectionName) : null;
        parentObjectName = navigation == null ? null : navigation.Inverse?.Name ?? navigation.Name;
        return navigation != null && typeof(IKeyedEntity).IsAssignableFrom(childType);
    }

    /// <summary>
    /// The foreign key between child and parent named by the child's reference (or the parent's
    /// collection): the child's column and the parent's key column that it holds.
    /// </summary>
    public bool TryGetForeignKey(Type childType, Type parentType, string parentObjectName, out (string, string) foreignKey)
    {
        var fk = _byInterface.TryGetValue(childType, out var child) ? child.FindNavigation(parentObjectName)?.ForeignKey : null;
        fk ??= _byInterface.TryGetValue(parentType, out var parent) ? parent.FindNavigation(parentObjectName)?.ForeignKey : null;
        foreignKey = fk == null ? default : (fk.Properties[0].Name, fk.PrincipalKey.Properties[0].Name);
        return fk != null;
    }

    private IEntityType Entity(Type type)
        => _byInterface.TryGetValue(type, out var entity) ? entity : throw new KeyNotFoundException($"{type.Name} is not in the data model.");
}
