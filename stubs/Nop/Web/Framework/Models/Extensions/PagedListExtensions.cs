// Stand-in for nopCommerce's Nop.Web.Framework.Models.Extensions (paging and grid helpers): cut a list to the grid's page and
// fill a BasePagedListModel from an IPagedList.
using Nop.Core;

namespace Nop.Web.Framework.Models.Extensions;

/// <summary>
/// Represents the paging and grid extensions of admin models
/// </summary>
public static class PagedListExtensions
{
    /// <summary>
    /// Cuts the list to the page the search model asks for
    /// </summary>
    /// <param name="list">All items</param>
    /// <param name="searchModel">Search model with the paging values</param>
    /// <returns>The page of items</returns>
    public static IPagedList<T> ToPagedList<T>(this IList<T> list, BaseSearchModel searchModel)
    {
        return new PagedList<T>(list, searchModel.Page - 1, searchModel.PageSize);
    }

    /// <summary>
    /// Fills the grid model: rows from the fill function, record counts from the paged list, draw from the search model
    /// </summary>
    /// <param name="listModel">Grid model</param>
    /// <param name="searchModel">Search model</param>
    /// <param name="objectList">Page of the source objects</param>
    /// <param name="dataFillFunction">Function returning the rows</param>
    /// <returns>The filled grid model</returns>
    public static TListModel PrepareToGrid<TListModel, TModel, TObject>(this TListModel listModel,
        BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IEnumerable<TModel>> dataFillFunction)
        where TListModel : BasePagedListModel<TModel>
    {
        ArgumentNullException.ThrowIfNull(listModel);

        listModel.Data = dataFillFunction().ToList();
        SetPaging(listModel, searchModel, objectList);

        return listModel;
    }

    /// <summary>
    /// Fills the grid model: rows from the asynchronous fill function, record counts from the paged list, draw from the search model
    /// </summary>
    /// <param name="listModel">Grid model</param>
    /// <param name="searchModel">Search model</param>
    /// <param name="objectList">Page of the source objects</param>
    /// <param name="dataFillFunction">Function returning the rows</param>
    /// <returns>The filled grid model</returns>
    public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
        BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
        where TListModel : BasePagedListModel<TModel>
    {
        ArgumentNullException.ThrowIfNull(listModel);

        var rows = new List<TModel>();
        await foreach (var row in dataFillFunction())
            rows.Add(row);

        listModel.Data = rows;
        SetPaging(listModel, searchModel, objectList);

        return listModel;
    }

    /// <summary>
    /// Sets the draw counter and the record counts of a grid model
    /// </summary>
    private static void SetPaging<TModel, TObject>(BasePagedListModel<TModel> listModel, BaseSearchModel searchModel, IPagedList<TObject> objectList)
    {
        listModel.Draw = searchModel?.Draw;
        listModel.RecordsTotal = objectList?.TotalCount ?? 0;
        listModel.RecordsFiltered = objectList?.TotalCount ?? 0;
    }
}
