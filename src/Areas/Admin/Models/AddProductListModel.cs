using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;

/// <summary>
/// Represents add product to OTTO list model
/// </summary>
public partial record AddProductListModel : BasePagedListModel<AddProductModel>
{
}
