using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models
{
    /// <summary>Represents a single Otto order record for admin display.</summary>
    public record OttoOrderModel : BaseNopEntityModel
    {
        /// <summary>Gets or sets the Otto account id.</summary>
        public int AccountId { get; set; }

        /// <summary>Gets or sets the Otto account name.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.Account")]
        public string AccountName { get; set; }

        /// <summary>Gets or sets the Otto order number.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.OrderNumber")]
        public string OrderNumber { get; set; }

        /// <summary>Gets or sets the Otto sales order id.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.SalesOrderId")]
        public string SalesOrderId { get; set; }

        /// <summary>Gets or sets the linked nopCommerce OrderId.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.OrderId")]
        public int OrderId { get; set; }

        /// <summary>Gets or sets the custom order number.</summary>
        public string CustomOrderNumber { get; set; }

        /// <summary>Gets or sets the store name.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.Store")]
        public string StoreName { get; set; }

        /// <summary>Gets or sets the Otto order status string.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.OttoStatus")]
        public string OttoStatus { get; set; }

        /// <summary>Gets or sets the payment method.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.PaymentMethod")]
        public string PaymentMethod { get; set; }

        /// <summary>Gets or sets the order date.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.OrderDate")]
        public DateTime? OrderDate { get; set; }

        /// <summary>Gets or sets the import status id.</summary>
        public int ImportStatusId { get; set; }

        /// <summary>Gets or sets the import status string.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.ImportStatus")]
        public string ImportStatus { get; set; }

        /// <summary>Gets or sets the shipment status id.</summary>
        public int ShipmentStatusId { get; set; }

        /// <summary>Gets or sets the shipment status string.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.ShipmentStatus")]
        public string ShipmentStatus { get; set; }

        /// <summary>Gets or sets the next shipment attempt timestamp.</summary>
        public DateTime? NextShipmentAttemptOn { get; set; }

        /// <summary>Gets or sets the last error message.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.LastError")]
        public string? LastError { get; set; }

        /// <summary>Gets or sets the UpdatedOn timestamp.</summary>
        public DateTime UpdatedOn { get; set; }
    }

    /// <summary>Represents a search model for the Otto order list.</summary>
    public record OttoOrderSearchModel : BaseSearchModel
    {
        #region Ctor

        public OttoOrderSearchModel()
        {
            AvailableAccounts = new List<SelectListItem>();
            AvailableImportStatuses = new List<SelectListItem>();
            AvailableShipmentStatuses = new List<SelectListItem>();
        }

        #endregion

        #region Properties

        /// <summary>Gets or sets the filter account id.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.Account")]
        public int AccountId { get; set; }

        /// <summary>Gets or sets the available accounts.</summary>
        public IList<SelectListItem> AvailableAccounts { get; set; }

        /// <summary>Gets or sets the filter import status id.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.ImportStatus")]
        public int ImportStatusId { get; set; }

        /// <summary>Gets or sets the available import statuses.</summary>
        public IList<SelectListItem> AvailableImportStatuses { get; set; }

        /// <summary>Gets or sets the filter shipment status id.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.ShipmentStatus")]
        public int ShipmentStatusId { get; set; }

        /// <summary>Gets or sets the available shipment statuses.</summary>
        public IList<SelectListItem> AvailableShipmentStatuses { get; set; }

        /// <summary>Gets or sets the search text (order number).</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.OrderNumber")]
        public string SearchText { get; set; }

        /// <summary>Gets or sets the OrderId filter.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.OrderId")]
        [UIHint("Int32Nullable")]
        public int? OrderId { get; set; }

        /// <summary>Gets or sets the ordered from date filter.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.OrderedFrom")]
        [UIHint("DateNullable")]
        public DateTime? OrderedFrom { get; set; }

        /// <summary>Gets or sets the ordered to date filter.</summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.OrderedTo")]
        [UIHint("DateNullable")]
        public DateTime? OrderedTo { get; set; }

        #endregion
    }

    /// <summary>Represents the Otto order list model.</summary>
    public record OttoOrderListModel : BasePagedListModel<OttoOrderModel>
    {
    }
}
