// Stand-in for the host platform's dictionary extensions (Briraria.Platform.Storage.Extensions).
namespace Briraria.Platform.Storage.Extensions;

public static class DictionaryExtensions
{
    /// <summary>
    /// The value under the key as TValue, or default when it is missing or of another type.
    /// </summary>
    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, object> dictionary, TKey key)
        => dictionary.TryGetValue(key, out var value) && value is TValue typed ? typed : default;
}
