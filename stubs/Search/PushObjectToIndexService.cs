// Stand-in for the host platform's search indexer (Briraria.Platform.Search.Indexer.Services.Components):
// takes the keys of saved rows of the types that the index holds. There is no search index here:
// the stand-in holds every type and keeps the keys it was given, in order.
using System.Collections.Concurrent;

namespace Briraria.Platform.Search.Indexer.Services.Components;

public interface IPushObjectToIndexService
{
    Task<bool> IsSupportedTypeAsync(Type type, CancellationToken cancellationToken = default);

    Task TryPushAsync(Type type, IEnumerable<object[]> keys, CancellationToken cancellationToken = default);
}

public class PushObjectToIndexService : IPushObjectToIndexService
{
    public ConcurrentQueue<(Type Type, object[] Key)> Pushed { get; } = new();

    public Task<bool> IsSupportedTypeAsync(Type type, CancellationToken cancellationToken = default)
        => Task.FromResult(true);

    public Task TryPushAsync(Type type, IEnumerable<object[]> keys, CancellationToken cancellationToken = default)
    {
        foreach (var key in keys)
            Pushed.Enqueue((type, key));
        return Task.CompletedTask;
    }
}
