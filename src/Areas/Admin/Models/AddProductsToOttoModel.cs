using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;

/// <summary>
/// Represents the model for adding selected products to an OTTO account
/// </summary>
public partial record AddProductsToOttoModel : BaseNopModel
{
    #region Ctor

    public AddProductsToOttoModel()
    {
        SelectedProductIds = [];
    }

    #endregion

    #region Properties

    public int AccountId { get; set; }
    public IList<int> SelectedProductIds { get; set; }

    #endregion
}
