// Stand-in for nopCommerce's Nop.Web.Framework.Models.BasePagedListModel<T>: the JSON a grid reads (data, draw, recordsTotal, recordsFiltered).
namespace Nop.Web.Framework.Models;

/// <summary>
/// Represents one page of grid rows
/// </summary>
/// <typeparam name="T">Row model type</typeparam>
public abstract partial record BasePagedListModel<T> : BaseNopModel
{
    /// <summary>Gets or sets the rows of the page</summary>
    public IEnumerable<T> Data { get; set; }

    /// <summary>Gets or sets the draw counter of the request</summary>
    public string Draw { get; set; }

    /// <summary>Gets or sets the number of records after filtering</summary>
    public int RecordsFiltered { get; set; }

    /// <summary>Gets or sets the total number of records</summary>
    public int RecordsTotal { get; set; }
}
