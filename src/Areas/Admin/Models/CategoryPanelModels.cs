/*
 * Plain data records for three admin panels: a product panel that groups listing rows per account,
 * a category panel that holds category mappings, and an order panel that carries import and
 * shipment state along with its lines and shipments. Each constructor starts its collections
 * empty, so a new model can be enumerated without null checks. No code here fills or checks any
 * value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models
{
    #region ProductPanel

    public record ProductPanelModel : BaseNopModel
    {
        /// <summary>
        /// A product with no accounts therefore shows an empty Accounts list, not null.
        /// </summary>
        public ProductPanelModel()
        {
            Accounts = new List<ProductPanelAccountModel>();
        }

        public int ProductId { get; set; }

        public string ProductName { get; set; }

        public int LogCount { get; set; }

        public IList<ProductPanelAccountModel> Accounts { get; set; }
    }

    public record ProductPanelAccountModel : BaseNopModel
    {
        public ProductPanelAccountModel()
        {
            Rows = new List<OttoProductModel>();
        }

        public int AccountId { get; set; }

        public string AccountName { get; set; }

        public bool UseSandbox { get; set; }

        public string CategoryOverride { get; set; }

        public string MappedCategory { get; set; }

        public string IneligibilityReason { get; set; }

        public IList<OttoProductModel> Rows { get; set; }
    }

    #endregion

    #region CategoryPanel

    public record CategoryPanelModel : BaseNopModel
    {
        public CategoryPanelModel()
        {
            Accounts = new List<CategoryMapModel>();
            // Because it starts empty, lookups into AccountNames work before any entry is added.
            AccountNames = new Dictionary<int, string>();
        }

        public int CategoryId { get; set; }

        public string CategoryName { get; set; }

        public IList<CategoryMapModel> Accounts { get; set; }

        public IDictionary<int, string> AccountNames { get; set; }
    }

    #endregion

    #region OrderPanel

    /// <summary>
    /// BaseNopEntityModel also supplies an Id, separate from OrderId below; nothing here keeps the
    /// two equal.
    /// </summary>
    public record OrderPanelModel : BaseNopEntityModel
    {
        public OrderPanelModel()
        {
            Positions = new List<OrderPanelPositionModel>();
            Shipments = new List<OrderPanelShipmentModel>();
        }

        public int OrderId { get; set; }

        public string AccountName { get; set; }

        public bool UseSandbox { get; set; }

        public string OrderNumber { get; set; }

        public string SalesOrderId { get; set; }

        public string OttoStatus { get; set; }

        public string PaymentMethod { get; set; }

        public DateTime? OrderDate { get; set; }

        /// <summary>
        /// ImportStatusId and the ImportStatus text are set on their own, so nothing here makes
        /// them agree; ShipmentStatusId and ShipmentStatus are the same.
        /// </summary>
        public int ImportStatusId { get; set; }

        public string ImportStatus { get; set; }

        public int ShipmentStatusId { get; set; }

        public string ShipmentStatus { get; set; }

        /// <summary>
        /// A null value here means no date is set, as for OrderDate and PiiDeletedOn.
        /// </summary>
        public DateTime? NextShipmentAttemptOn { get; set; }

        public string LastError { get; set; }

        public DateTime? PiiDeletedOn { get; set; }

        public bool CanSendShipments { get; set; }

        public bool CanEdit { get; set; }

        public int LogCount { get; set; }

        public IList<OrderPanelPositionModel> Positions { get; set; }

        public IList<OrderPanelShipmentModel> Shipments { get; set; }
    }

    #endregion
}
