// Stand-in for nopCommerce's admin page models that the host passes to widgets as additionalData
// (Nop.Web.Areas.Admin.Models.Catalog.ProductModel, CategoryModel; Nop.Web.Areas.Admin.Models.Orders.OrderModel).
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    /// <summary>
    /// Represents the model of the product edit page
    /// </summary>
    public partial record ProductModel : BaseNopEntityModel;

    /// <summary>
    /// Represents the model of the category edit page
    /// </summary>
    public partial record CategoryModel : BaseNopEntityModel;
}

namespace Nop.Web.Areas.Admin.Models.Orders
{
    /// <summary>
    /// Represents the model of the order edit page
    /// </summary>
    public partial record OrderModel : BaseNopEntityModel;
}
