namespace Briraria.Delo.Platform.Storage.Extensions;

/// <summary>
/// Projections of a sequence through a function that takes extra arguments besides the element.
/// </summary>
public static class SequenceExtensions
{
    /// <summary>
    /// Applies the function to each element with the same two extra arguments.
    /// </summary>
    public static IEnumerable<T> Select<T>(this IEnumerable<T> source, Func<T, char, int, T> selector, char arg1, int arg2)
        => source.Select(item => selector(item, arg1, arg2));

    /// <summary>
    /// Awaits the asynchronous function for each element in turn, never two at once (they may share
    /// one data context), and yields the results in the order of the source.
    /// </summary>
    public static async IAsyncEnumerable<TResult> SelectAsync<TSource, TArg1, TArg2, TResult>(this IEnumerable<TSource> source,
        Func<TSource, TArg1, TArg2, CancellationToken, Task<TResult>> selector, TArg1 arg1, TArg2 arg2,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        foreach (var item in source)
        {
            cancellationToken.ThrowIfCancellationRequested();
            yield return await selector(item, arg1, arg2, cancellationToken);
        }
    }

    /// <summary>
    /// Awaits the asynchronous function for each element in turn, with the same three extra
    /// arguments, never two at once, and yields the results in the order of the source.
    /// </summary>
    public static async IAsyncEnumerable<TResult> SelectAsync<TSource, TArg1, TArg2, TArg3, TResult>(this IEnumerable<TSource> source,
        Func<TSource, TArg1, TArg2, TArg3, CancellationToken, Task<TResult>> selector, TArg1 arg1, TArg2 arg2, TArg3 arg3,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        foreach (var item in source)
        {
            cancellationToken.ThrowIfCancellationRequested();
            yield return await selector(item, arg1, arg2, arg3, cancellationToken);
        }
    }
}
