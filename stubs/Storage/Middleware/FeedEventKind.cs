// Stand-in for the host platform's event kinds (Briraria.Platform.Storage.Middleware): whether an
// event of the queue tells of a new object or of a changed one.
namespace Briraria.Platform.Storage.Middleware;

public enum FeedEventKind
{
    KindCreated,
    KindChanged
}
