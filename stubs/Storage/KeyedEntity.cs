// Stand-in for the host platform's entity base class (Briraria.Platform.Storage): property access by
// name, key values (the properties of [PrimaryKey] or [Key]) and modified flags, implemented once by reflection.
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Storage;

public abstract class KeyedEntity : IKeyedEntity
{
    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> KeyProperties = new();
    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> HandleProperties = new();
    private readonly HashSet<string> _modified = new();

    /// <summary>
    /// A new entity holds an empty handle in each of its contents columns, as the host gives it.
    /// </summary>
    protected KeyedEntity()
    {
        foreach (var property in HandleProperties.GetOrAdd(GetType(),
                     t => t.GetProperties().Where(p => p.PropertyType == typeof(Blob.Handle) && p.CanWrite).ToArray()))
        {
            property.SetValue(this, new Blob.Handle());
        }
    }

    [NotMapped]
    public object this[string propertyName]
    {
        get => Property(propertyName).GetValue(this);
        set
        {
            Property(propertyName).SetValue(this, value);
            _modified.Add(propertyName);
        }
    }

    [NotMapped]
    public object[] KeyValues => KeyProperties
        .GetOrAdd(GetType(), t => t.GetCustomAttribute<PrimaryKeyAttribute>() is { } key
            ? key.PropertyNames.Select(t.GetProperty).ToArray()
            : t.GetProperties().Where(p => p.IsDefined(typeof(KeyAttribute))).ToArray())
        .Select(p => p.GetValue(this))
        .ToArray();

    public bool IsModified(string propertyName) => _modified.Contains(propertyName);

    public void ResetModifiedFlags() => _modified.Clear();

    private PropertyInfo Property(string name)
        => GetType().GetProperty(name) ?? throw new ArgumentException($"{GetType().Name} has no property {name}", nameof(name));
}
