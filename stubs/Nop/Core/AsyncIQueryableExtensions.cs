// Stand-in for nopCommerce's async IQueryable extensions (ToListAsync, FirstOrDefaultAsync, ToPagedListAsync, ...): they run the
// query as SQL through linq2db. In namespace System.Linq, as callers use them without a using of their own.
using System.Linq.Expressions;
using LinqToDB.Async;
using Nop.Core;

namespace System.Linq;

/// <summary>
/// Async extensions of IQueryable over linq2db
/// </summary>
public static partial class AsyncIQueryableExtensions
{
    /// <summary>Runs the query and returns the rows as a list</summary>
    public static Task<List<TSource>> ToListAsync<TSource>(this IQueryable<TSource> source)
        => AsyncExtensions.ToListAsync(source);

    /// <summary>Returns the first row, or default</summary>
    public static Task<TSource> FirstOrDefaultAsync<TSource>(this IQueryable<TSource> source)
        => AsyncExtensions.FirstOrDefaultAsync(source);

    /// <summary>Returns the first row matching the predicate, or default</summary>
    public static Task<TSource> FirstOrDefaultAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate)
        => AsyncExtensions.FirstOrDefaultAsync(source, predicate);

    /// <summary>Determines whether the query has any row</summary>
    public static Task<bool> AnyAsync<TSource>(this IQueryable<TSource> source)
        => AsyncExtensions.AnyAsync(source);

    /// <summary>Determines whether any row matches the predicate</summary>
    public static Task<bool> AnyAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate)
        => AsyncExtensions.AnyAsync(source, predicate);

    /// <summary>Counts the rows</summary>
    public static Task<int> CountAsync<TSource>(this IQueryable<TSource> source)
        => AsyncExtensions.CountAsync(source);

    /// <summary>Counts the rows matching the predicate</summary>
    public static Task<int> CountAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate)
        => AsyncExtensions.CountAsync(source, predicate);

    /// <summary>
    /// Runs the query for one page and the total count
    /// </summary>
    /// <param name="source">Source</param>
    /// <param name="pageIndex">Page index (0-based)</param>
    /// <param name="pageSize">Page size</param>
    /// <param name="getOnlyTotalCount">Whether only the total count is needed (the page stays empty)</param>
    /// <returns>The page</returns>
    public static async Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize, bool getOnlyTotalCount = false)
    {
        if (source == null)
            return new PagedList<T>(new List<T>(), pageIndex, pageSize);

        pageSize = Math.Max(pageSize, 1);
        pageIndex = Math.Max(pageIndex, 0);

        var count = await AsyncExtensions.CountAsync(source);
        var data = new List<T>();
        if (!getOnlyTotalCount)
            data.AddRange(await AsyncExtensions.ToListAsync(source.Skip((int)Math.Min((long)pageIndex * pageSize, int.MaxValue)).Take(pageSize)));

        return new PagedList<T>(data, pageIndex, pageSize, count);
    }
}
