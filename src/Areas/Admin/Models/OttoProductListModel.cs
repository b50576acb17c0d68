using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;

/// <summary>
/// Represents OTTO products list model
/// </summary>
public partial record OttoProductListModel : BasePagedListModel<OttoProductModel>
{
}
