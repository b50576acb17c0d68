using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;

/// <summary>
/// Represents a nopCommerce product ready to be added to OTTO
/// </summary>
public partial record AddProductModel : BaseNopEntityModel
{
    #region Properties

    public string Name { get; set; }

    public string Sku { get; set; }

    public string Gtin { get; set; }

    public bool Published { get; set; }

    public bool IsOnOtto { get; set; }

    #endregion
}
