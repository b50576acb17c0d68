// Stand-in for nopCommerce's async IEnumerable extensions: SelectAwait over a plain list (e.g. an IPagedList) gives an
// IAsyncEnumerable. In namespace System.Linq, as callers use it without a using of their own.
namespace System.Linq;

/// <summary>
/// Async extensions of IEnumerable
/// </summary>
public static partial class AsyncIEnumerableExtensions
{
    /// <summary>
    /// Projects each element with an async selector, in order
    /// </summary>
    /// <typeparam name="TSource">Type of the source elements</typeparam>
    /// <typeparam name="TResult">Type of the results</typeparam>
    /// <param name="source">Source</param>
    /// <param name="selector">Async selector</param>
    /// <returns>The results as an async sequence</returns>
    public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source,
        Func<TSource, ValueTask<TResult>> selector)
    {
        foreach (var item in source)
            yield return await selector(item);
    }
}
