using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// An entity known only by the name of its interface and its key values, not read from the
/// database (the holder of a blob handle whose entity was not loaded). Its properties are the key
/// values alone and are not changed.
/// </summary>
public sealed class SimpleEntity(string interfaceName, params object[] keyValues) : IKeyedEntity
{
    public string InterfaceName { get; } = interfaceName;

    public object[] KeyValues { get; } = keyValues;

    public object this[string propertyName]
    {
        get => throw new NotSupportedException($"{InterfaceName} is known by its key values only");
        set => throw new NotSupportedException($"{InterfaceName} is known by its key values only");
    }

    public bool IsModified(string propertyName) => false;

    public void ResetModifiedFlags()
    {
    }
}
