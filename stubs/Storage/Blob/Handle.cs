// Stand-in for the host platform's blob handle (Briraria.Platform.Storage.Blob): the contents of a
// binary column, set from a stream or from another handle and stored with the row.
using Briraria.Platform.Storage.Blob.HandleSources;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Platform.Storage.Blob;

public class Handle
{
    public Handle()
    {
    }

    public Handle(byte[] data) => Data = data;

    public byte[] Data { get; private set; }

    /// <summary>
    /// The entity whose column holds this handle, when the handle was registered with an operation.
    /// </summary>
    public IKeyedEntity Entity { get; set; }

    /// <summary>
    /// The name of the entity interface whose column holds this handle (IRefFileEds for a
    /// signature's data), null when the handle was not registered with an entity.
    /// </summary>
    public string Root => Entity == null ? null : "I" + Entity.GetType().Name;

    /// <summary>
    /// The key values of the entity that holds this handle, null when none.
    /// </summary>
    public object[] KeyValues => Entity?.KeyValues;

    private bool _modified;

    private object _source;

    /// <summary>
    /// Where the contents set during this operation came from (a HandleSource for another
    /// handle's contents), null when none of that kind.
    /// </summary>
    public T GetSource<T>() where T : class => _source as T;

    /// <summary>
    /// Whether the contents were set during this operation.
    /// </summary>
    public bool IsModified() => _modified;

    public void SetSource(Stream source, IMiddlewareContext context)
    {
        using var buffer = new MemoryStream();
        source.CopyTo(buffer);
        Data = buffer.ToArray();
        _modified = true;
    }

    public void SetSource(Handle source, IMiddlewareContext context)
    {
        Data = source?.Data;
        _modified = true;
        _source = new HandleSource(source);
    }
}
