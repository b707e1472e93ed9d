/*
 * Wraps the given collection without copying. Count, IsReadOnly and Clear pass straight through,
 * Add casts items down to TClass, Contains and Remove test for TClass first, and enumeration
 * upcasts each stored item.
 */
using System.Collections;

namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// Shows a navigation collection of entity classes as a collection of their interfaces.
/// </summary>
public sealed class CollectionAdapter<TClass, TInterface> : ICollection<TInterface> where TClass : TInterface
{
    private readonly ICollection<TClass> _inner;

    public CollectionAdapter(ICollection<TClass> inner) => _inner = inner;

    public int Count => _inner.Count;

    public bool IsReadOnly => _inner.IsReadOnly;

    /// <summary>
    /// An item of another TInterface implementation throws InvalidCastException here.
    /// </summary>
    public void Add(TInterface item) => _inner.Add((TClass)item);

    public void Clear() => _inner.Clear();

    /// <summary>
    /// An item that is not a TClass cannot be in the list, so Contains and Remove return false
    /// without touching the inner collection.
    /// </summary>
    public bool Contains(TInterface item) => item is TClass c && _inner.Contains(c);

    public void CopyTo(TInterface[] array, int arrayIndex)
    {
        foreach (var item in _inner)
            array[arrayIndex++] = item;
    }

    public bool Remove(TInterface item) => item is TClass c && _inner.Remove(c);

    public IEnumerator<TInterface> GetEnumerator() => _inner.Cast<TInterface>().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
