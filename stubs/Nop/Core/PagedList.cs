// Stand-in for nopCommerce's Nop.Core.IPagedList<T> and PagedList<T>: one page of a list with the total count.
namespace Nop.Core;

/// <summary>
/// Paged list interface
/// </summary>
public partial interface IPagedList<T> : IList<T>
{
    /// <summary>Gets the page index (0-based)</summary>
    int PageIndex { get; }

    /// <summary>Gets the page size</summary>
    int PageSize { get; }

    /// <summary>Gets the total count of items over all pages</summary>
    int TotalCount { get; }

    /// <summary>Gets the number of pages</summary>
    int TotalPages { get; }
}

/// <summary>
/// Paged list
/// </summary>
public partial class PagedList<T> : List<T>, IPagedList<T>
{
    /// <summary>
    /// Creates a page of the source
    /// </summary>
    /// <param name="source">Source: the whole list, or already the page when totalCount is passed</param>
    /// <param name="pageIndex">Page index (0-based)</param>
    /// <param name="pageSize">Page size</param>
    /// <param name="totalCount">Total count when the source is already the page</param>
    public PagedList(IList<T> source, int pageIndex, int pageSize, int? totalCount = null)
    {
        pageSize = Math.Max(pageSize, 1);
        pageIndex = Math.Max(pageIndex, 0);

        TotalCount = totalCount ?? source.Count;
        PageSize = pageSize;
        PageIndex = pageIndex;
        TotalPages = (int)((TotalCount + (long)pageSize - 1) / pageSize);

        AddRange(totalCount != null ? source : source.Skip((int)Math.Min((long)pageIndex * pageSize, int.MaxValue)).Take(pageSize));
    }

    /// <inheritdoc />
    public int PageIndex { get; }

    /// <inheritdoc />
    public int PageSize { get; }

    /// <inheritdoc />
    public int TotalCount { get; }

    /// <inheritdoc />
    public int TotalPages { get; }
}
