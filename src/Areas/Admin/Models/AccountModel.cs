/*
 * Carries one seller account's settings between the admin edit view and its controller, in both
 * directions. Model binding fills each editable setting from the posted form. Each dropdown pairs
 * a selected-value property with an IList of SelectListItem choices. The constructor gives every
 * choice list an empty instance, and whoever builds the view must fill them. An HTML select posts
 * back only its chosen value, so a bound model comes back with those lists still empty.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.ModelBinding;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models
{
    /// <summary>
    /// Deriving from BaseNopEntityModel supplies the entity Id and CustomProperties. Being a
    /// record, it compares member by member, but the choice lists compare by reference, so two
    /// models with equal settings and separate empty lists are not equal.
    /// </summary>
    public record AccountModel : Nop.Web.Framework.Models.BaseNopEntityModel
    {
        /// <summary>
        /// Creating every choice list here lets a view enumerate them with no null checks, even
        /// when no caller populated them.
        /// </summary>
        public AccountModel()
        {
            AvailableStores = new List<SelectListItem>();
            AvailableListingModes = new List<SelectListItem>();
            AvailableProductKeys = new List<SelectListItem>();
            AvailableUnknownProductBehaviours = new List<SelectListItem>();
            AvailableCarriers = new List<SelectListItem>();
            AvailableReturnCarriers = new List<SelectListItem>();
        }
        #region Properties

        /// <summary>
        /// NopResourceDisplayName takes the label from the locale resources under this key, so
        /// every key used in this model needs a matching resource string.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.Name")]
        public string Name { get; set; }

        /// <summary>
        /// A bool missing from the posted form binds as false, so this and the other flags stay off
        /// unless the form sends true.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.Active")]
        public bool Active { get; set; }

        /// <summary>
        /// Receives the Value of the chosen AvailableStores item. That Value must be integer text
        /// such as "1"; otherwise binding records a model state error and StoreId stays 0.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.StoreId")]
        public int StoreId { get; set; }
        public IList<SelectListItem> AvailableStores { get; set; }

        /// <summary>
        /// No range attribute applies, so zero and negative numbers bind as entered.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.DisplayOrder")]
        public int DisplayOrder { get; set; }

        // API credentials
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ClientId")]
        public string ClientId { get; set; }

        /// <summary>
        /// DataType.Password makes the editor render a password input. NoTrim stops the nopCommerce
        /// binder from stripping leading or trailing spaces, which may be part of the secret.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ClientSecret")]
        [DataType(DataType.Password)]
        [NoTrim]
        public string ClientSecret { get; set; }

        /// <summary>
        /// Has no label key and is independent of ClientSecret within this model, so whoever builds
        /// the model sets it separately.
        /// </summary>
        public bool HasClientSecret { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.Scopes")]
        public string Scopes { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.UseSandbox")]
        public bool UseSandbox { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.PartnerId")]
        public string PartnerId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.PartnerName")]
        public string PartnerName { get; set; }

        /// <summary>
        /// Binds from the chosen AvailableListingModes Value, which has to parse as an int, just as
        /// for StoreId.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ListingMode")]
        public int ListingModeId { get; set; }
        public IList<SelectListItem> AvailableListingModes { get; set; }

        /// <summary>
        /// Paired with AvailableProductKeys on the same terms as ListingModeId.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProductKey")]
        public int ProductKeyId { get; set; }
        public IList<SelectListItem> AvailableProductKeys { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.SkuPrefix")]
        public string SkuPrefix { get; set; }

        // Products
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.DefaultCategory")]
        public string DefaultCategory { get; set; }

        /// <summary>
        /// Held as a string, so the chosen Value binds with no conversion. DefaultBrandName below
        /// has no label key, and nothing here keeps the two in step.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.DefaultBrand")]
        public string DefaultBrandId { get; set; }

        public string DefaultBrandName { get; set; }

        /// <summary>
        /// Free text. This model imposes no structure on it, and the same holds for
        /// AttributeMapping and CarrierMapping.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.BrandMapping")]
        public string BrandMapping { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.AttributeMapping")]
        public string AttributeMapping { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.IncludeDescription")]
        public bool IncludeDescription { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.IncludeImages")]
        public bool IncludeImages { get; set; }

        /// <summary>
        /// Works like the brand pair: a string id plus a name with no label key.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ShippingProfile")]
        public string ShippingProfileId { get; set; }

        public string ShippingProfileName { get; set; }

        /// <summary>
        /// Stored as text, so any number parsing happens outside this model.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProcessingTime")]
        public string ProcessingTime { get; set; }

        /// <summary>
        /// The five product safety fields are plain strings with no format attributes, so binding
        /// accepts any text, including empty.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProductSafetyName")]
        public string ProductSafetyName { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProductSafetyAddress")]
        public string ProductSafetyAddress { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProductSafetyEmail")]
        public string ProductSafetyEmail { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProductSafetyUrl")]
        public string ProductSafetyUrl { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProductSafetyPhone")]
        public string ProductSafetyPhone { get; set; }

        // Prices
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.UploadPrices")]
        public bool UploadPrices { get; set; }

        /// <summary>
        /// Form values bind with the current request culture. With a comma decimal separator,
        /// "12,5" becomes 12.5 m.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.PriceMarkupPercent")]
        public decimal PriceMarkupPercent { get; set; }

        // Stock
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.UploadQuantities")]
        public bool UploadQuantities { get; set; }

        /// <summary>
        /// Like MaxQuantity and DefaultQuantity, this is a plain int with no range attribute, so
        /// zero and negative values bind unchanged.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.QuantityReserve")]
        public int QuantityReserve { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.MaxQuantity")]
        public int MaxQuantity { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.DefaultQuantity")]
        public int DefaultQuantity { get; set; }

        // Orders
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ImportOrders")]
        public bool ImportOrders { get; set; }

        /// <summary>
        /// UIHint picks the DateTimeNullable editor template. An empty posted value binds as null
        /// rather than as a date.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ImportOrdersFrom")]
        [UIHint("DateTimeNullable")]
        public DateTime? ImportOrdersFrom { get; set; }

        /// <summary>
        /// Nullable and without a UIHint. Null means no sync time is held.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.LastOrdersSync")]
        public DateTime? LastOrdersSync { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.UseOneCustomerForAllOrders")]
        public bool UseOneCustomerForAllOrders { get; set; }

        /// <summary>
        /// Nothing in this model requires an address when UseOneCustomerForAllOrders is true.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.VirtualCustomerEmail")]
        public string VirtualCustomerEmail { get; set; }

        /// <summary>
        /// Binds an int from the chosen AvailableUnknownProductBehaviours Value, the same way
        /// ListingModeId does.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.UnknownProductBehaviour")]
        public int UnknownProductBehaviourId { get; set; }

        public IList<SelectListItem> AvailableUnknownProductBehaviours { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.CancelOnOtto")]
        public bool CancelOnOtto { get; set; }

        // Shipments
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.UploadShipments")]
        public bool UploadShipments { get; set; }

        /// <summary>
        /// A string, so the chosen AvailableCarriers Value binds directly with no integer parsing.
        /// ReturnCarrier works the same way.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.DefaultCarrier")]
        public string DefaultCarrier { get; set; }

        public IList<SelectListItem> AvailableCarriers { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.CarrierMapping")]
        public string CarrierMapping { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ReturnCarrier")]
        public string ReturnCarrier { get; set; }

        public IList<SelectListItem> AvailableReturnCarriers { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ReturnAddressCarrierId")]
        public string ReturnAddressCarrierId { get; set; }

        /// <summary>
        /// Kept as text so postal codes with leading zeros survive, e.g. "01067" does not become
        /// 1067.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ShipFromZipCode")]
        public string ShipFromZipCode { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ShipFromCity")]
        public string ShipFromCity { get; set; }

        // ── Read-only display info ────────────────────────────────────────────
        public string StoreName { get; set; }
        /// <summary>
        /// Text shown next to ListingModeId. Nothing in this model derives one from the other.
        /// </summary>
        public string ListingMode { get; set; }
        /// <summary>
        /// A string, so any counts arrive already formatted as text.
        /// </summary>
        public string ProductCounts { get; set; }
        #endregion
    }
}
