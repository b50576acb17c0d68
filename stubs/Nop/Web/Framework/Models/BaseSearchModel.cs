// Stand-in for nopCommerce's Nop.Web.Framework.Models.BaseSearchModel: the paging values a grid posts (DataTables style).
namespace Nop.Web.Framework.Models;

/// <summary>
/// Represents the base search model of a grid
/// </summary>
public abstract partial record BaseSearchModel : BaseNopModel
{
    /// <summary>Page size of admin grids</summary>
    protected const int GridPageSize = 15;

    /// <summary>Page size of grids in popup windows</summary>
    protected const int PopupGridPageSize = 7;

    /// <summary>Gets the page number (1-based) from Start and Length</summary>
    public int Page => Length > 0 ? Start / Length + 1 : 1;

    /// <summary>Gets the page size</summary>
    public int PageSize => Length > 0 ? Length : GridPageSize;

    /// <summary>Gets or sets the comma-separated page sizes a grid offers</summary>
    public string AvailablePageSizes { get; set; }

    /// <summary>Gets or sets the draw counter the grid sends back unchanged</summary>
    public string Draw { get; set; }

    /// <summary>Gets or sets the index of the first record</summary>
    public int Start { get; set; }

    /// <summary>Gets or sets the number of records per page</summary>
    public int Length { get; set; }

    /// <summary>Sets the page size and the offered page sizes of an admin grid</summary>
    public void SetGridPageSize()
    {
        SetPageSize(GridPageSize);
    }

    /// <summary>Sets the page size and the offered page sizes of a grid in a popup window</summary>
    public void SetPopupGridPageSize()
    {
        SetPageSize(PopupGridPageSize);
    }

    /// <summary>Sets the page size and the offered page sizes</summary>
    protected void SetPageSize(int pageSize)
    {
        Start = 0;
        Length = pageSize;
        AvailablePageSizes = string.Join(", ", new[] { PopupGridPageSize, GridPageSize, 20, 50, 100 }.Append(pageSize).Distinct().Order());
    }
}
