namespace Briraria.Delo.Platform.Storage.Model.Helpers;

/// <summary>
/// Localized names of entities and their columns: the key is "Entity_name" or
/// "Entity_Column_name", where Entity is the interface name without its leading "I".
/// </summary>
public static class ResourceHelper<TRW> where TRW : class, IResourceManagerWrapper, new()
{
    private static readonly TRW Wrapper = new();

    public static string GetResource<T>(string columnName = null, string suffix = "_name")
        => GetResource(EntityName(typeof(T)), columnName, suffix);

    public static string GetResource(string typeName, string columnName = null, string suffix = "_name")
    {
        var key = columnName == null ? typeName + suffix : typeName + "_" + columnName + suffix;
        return Wrapper.ResourceManager.GetString(key) ?? key;
    }

    public static string GetResourceName(Type type, string columnName = null)
        => GetResource(EntityName(type), columnName);

    public static string GetResourceName(string typeName, string columnName = null)
        => GetResource(typeName, columnName);

    private static string EntityName(Type type)
        => type.IsInterface && type.Name.StartsWith('I') ? type.Name[1..] : type.Name;
}
