// Stand-in for the host platform's settings service (Briraria.Platform.AppSettings): a settings
// object by type and instance name, read from the configuration section
// Briraria:<last part of the type's namespace>:<name> (ProtocolCfg "Default" ->
// Briraria:ExtendedProtocol:Default); without one, none (null). The settings types that the
// modules store (their AppSettingsTypeMappingServicePart registrations) are searched for the
// settings objects that they hold.
using System.Reflection;
using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.AppSettings;

public interface IAppSettingsService
{
    Task<T> GetAsync<T>(string name, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every object of type T held by a stored settings instance (a property of a settings type,
    /// or deeper), keyed by "namespace.type;instance;property path" of the instance that holds it.
    /// </summary>
    Task<IReadOnlyDictionary<string, T>> GetListByChildTypeAsync<T>(CancellationToken cancellationToken = default) where T : class;
}

public class AppSettingsService(IConfiguration configuration = null, IEnumerable<AppSettingsTypeMappingServicePart> parts = null) : IAppSettingsService
{
    public Task<T> GetAsync<T>(string name, CancellationToken cancellationToken = default)
    {
        var section = configuration?.GetSection($"Briraria:{typeof(T).Namespace?.Split('.').Last()}:{name}");
        return Task.FromResult(section != null && section.Exists() ? section.Get<T>() : default);
    }

    public Task<IReadOnlyDictionary<string, T>> GetListByChildTypeAsync<T>(CancellationToken cancellationToken = default) where T : class
    {
        var result = new Dictionary<string, T>();
        if (configuration == null || parts == null)
            return Task.FromResult<IReadOnlyDictionary<string, T>>(result);
        foreach (var type in parts.SelectMany(p => p.SupportedTypes).Distinct())
        {
            if (ChildPaths(type, typeof(T), "", 0).ToList() is not { Count: > 0 } paths)
                continue;
            // Types of one namespace share its section: an instance counts for a type when it
            // holds the child.
            foreach (var instance in configuration.GetSection($"Briraria:{type.Namespace?.Split('.').Last()}").GetChildren())
            {
                var settings = instance.Get(type);
                foreach (var path in paths)
                    if (Value(settings, path) is T child)
                        result[$"{type.FullName};{instance.Key};{path}"] = child;
            }
        }
        return Task.FromResult<IReadOnlyDictionary<string, T>>(result);
    }

    private static IEnumerable<string> ChildPaths(Type type, Type child, string prefix, int depth)
    {
        if (depth > 4)
            yield break;
        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var path = prefix + property.Name;
            if (property.PropertyType == child)
                yield return path;
            else if (property.PropertyType.IsClass && property.PropertyType != typeof(string))
                foreach (var inner in ChildPaths(property.PropertyType, child, path + ".", depth + 1))
                    yield return inner;
        }
    }

    private static object Value(object settings, string path)
    {
        foreach (var name in path.Split('.'))
            settings = settings?.GetType().GetProperty(name)!.GetValue(settings);
        return settings;
    }
}
