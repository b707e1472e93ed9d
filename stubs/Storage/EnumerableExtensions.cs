// Stand-in for the host platform's collection extensions (Briraria.Platform.Storage).
namespace Briraria.Platform.Storage;

public static class EnumerableExtensions
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

    /// <summary>
    /// Any() that is false for a null source.
    /// </summary>
    public static bool NullableAny<T>(this IEnumerable<T> source, Func<T, bool> predicate = null)
        => source != null && (predicate == null ? source.Any() : source.Any(predicate));

    /// <summary>
    /// Removes the item from the collection behind the sequence (an entity's collection).
    /// </summary>
    public static bool Remove<T>(this IEnumerable<T> source, T item) => ((ICollection<T>)source).Remove(item);
}
