// Stand-in for the host platform's blob handle sources (Briraria.Platform.Storage.Blob.HandleSources):
// where the contents of a handle came from.
namespace Briraria.Platform.Storage.Blob.HandleSources;

/// <summary>
/// Contents taken from another handle.
/// </summary>
public class HandleSource(Handle value)
{
    public Handle Value { get; } = value;
}
