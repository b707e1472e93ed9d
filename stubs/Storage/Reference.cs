// Stand-in for the host platform's Reference<T> (Briraria.Platform.Storage): a scoped holder of an
// object that several services share, such as the connection of a request.
namespace Briraria.Platform.Storage;

public class Reference<T> where T : class
{
    public T Target { get; set; }
}
