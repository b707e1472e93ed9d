// Stand-in for the host platform's IKeyedEntity (Briraria.Platform.Storage): an entity whose
// properties can be read and written by name, whose key values are known and which remembers the
// properties that the API set (its modified flags).
namespace Briraria.Platform.Storage;

public interface IKeyedEntity
{
    object this[string propertyName] { get; set; }

    object[] KeyValues { get; }

    bool IsModified(string propertyName);

    void ResetModifiedFlags();
}
