/*
 * The lines of the order panel: one record per OTTO position item and one per shop shipment with
 * what the plugin stored about it.
 */
using System;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models
{
    #region OrderPanel

    /// <summary>
    /// Represents an OTTO position item of the order panel
    /// </summary>
    public record OrderPanelPositionModel : BaseNopModel
    {
        public string PositionItemId { get; set; }

        public string Sku { get; set; }

        public string Ean { get; set; }

        public string FulfillmentStatus { get; set; }

        public decimal GrossPrice { get; set; }

        /// <summary>
        /// The shop shipment the position was sent with; 0 when not sent by the plugin
        /// </summary>
        public int ShipmentId { get; set; }

        public DateTime? SentOn { get; set; }

        public DateTime? CancelledOn { get; set; }

        public bool CancellationSent { get; set; }
    }

    /// <summary>
    /// Represents a shop shipment of the order panel; Id is the shipment identifier
    /// </summary>
    public record OrderPanelShipmentModel : BaseNopEntityModel
    {
        public string TrackingNumber { get; set; }

        public DateTime? ShippedDate { get; set; }

        public string OttoShipmentId { get; set; }

        /// <summary>
        /// The stored send time (round-trip format), "skipped" when the parcel was skipped, null when not sent
        /// </summary>
        public string SentToOtto { get; set; }

        public string ReturnTrackingNumber { get; set; }
    }

    #endregion
}
