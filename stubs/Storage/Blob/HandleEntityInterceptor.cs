// Stand-in for the host platform's registration of blob handles with their entities
// (Briraria.Platform.Storage.Blob): each handle that an entity read from the database holds in its
// contents columns knows that entity (Handle.Entity, Root, KeyValues).
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Briraria.Platform.Storage.Blob;

public class HandleEntityInterceptor : IMaterializationInterceptor
{
    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> HandleProperties = new();

    /// <summary>
    /// The one instance: EF builds its internal services anew for each instance of this kind of interceptor.
    /// </summary>
    public static HandleEntityInterceptor Instance { get; } = new();

    private HandleEntityInterceptor()
    {
    }

    public object InitializedInstance(MaterializationInterceptionData materializationData, object entity)
    {
        if (entity is IKeyedEntity keyedEntity)
        {
            foreach (var property in HandleProperties.GetOrAdd(entity.GetType(), t => t.GetProperties().Where(p => p.PropertyType == typeof(Handle)).ToArray()))
            {
                if (property.GetValue(entity) is Handle handle)
                    handle.Entity = keyedEntity;
            }
        }
        return entity;
    }
}
