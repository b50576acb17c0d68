using System;
using Nop.Core;

namespace MelveVo.Plugin.Marketplace.Otto.Domain;

/// <summary>
/// Represents an OTTO product or product variation mapping.
/// </summary>
public class OttoProduct : BaseEntity
{
    /// <summary>
    /// Gets or sets the OTTO account identifier.
    /// </summary>
    public int AccountId { get; set; }

    /// <summary>
    /// Gets or sets the product identifier.
    /// </summary>
    public int ProductId { get; set; }

    /// <summary>
    /// Gets or sets the combination identifier.
    /// </summary>
    public int CombinationId { get; set; }

    /// <summary>
    /// Gets or sets the SKU.
    /// </summary>
    public string Sku { get; set; }

    /// <summary>
    /// Gets or sets the product reference.
    /// </summary>
    public string ProductReference { get; set; }

    /// <summary>
    /// Gets or sets the EAN sent to OTTO.
    /// </summary>
    public string Ean { get; set; }

    /// <summary>
    /// Gets or sets the MOIN.
    /// </summary>
    public string Moin { get; set; }

    /// <summary>
    /// Gets or sets the shop URL.
    /// </summary>
    public string ShopUrl { get; set; }

    /// <summary>
    /// Gets or sets the OTTO category sent.
    /// </summary>
    public string OttoCategory { get; set; }

    /// <summary>
    /// Gets or sets the category override.
    /// </summary>
    public string CategoryOverride { get; set; }

    /// <summary>
    /// Gets or sets the OTTO brand identifier sent.
    /// </summary>
    public string BrandId { get; set; }

    /// <summary>
    /// Gets or sets the synchronization status.
    /// </summary>
    public int StatusId { get; set; }

    /// <summary>
    /// Gets or sets the OTTO process identifier of the product submission.
    /// </summary>
    public string ProcessId { get; set; }

    /// <summary>
    /// Gets or sets the OTTO process identifier of the price submission.
    /// </summary>
    public string PriceProcessId { get; set; }

    /// <summary>
    /// Gets or sets a hash of the submitted data.
    /// </summary>
    public string DataHash { get; set; }

    /// <summary>
    /// Gets or sets the last submitted price.
    /// </summary>
    public decimal? LastPrice { get; set; }

    /// <summary>
    /// Gets or sets the last submitted quantity.
    /// </summary>
    public int? LastQuantity { get; set; }

    public string DeliveryProfileSent { get; set; }

    /// <summary>
    /// Gets or sets the last error message.
    /// </summary>
    public string LastError { get; set; }

    /// <summary>
    /// Gets or sets the last issues list.
    /// </summary>
    public string LastIssues { get; set; }

    /// <summary>
    /// Gets or sets the submission attempts.
    /// </summary>
    public int Attempts { get; set; }

    /// <summary>
    /// Gets or sets the next attempt date.
    /// </summary>
    public DateTime? NextAttemptOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the submitted date.
    /// </summary>
    public DateTime? SubmittedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the last status check date.
    /// </summary>
    public DateTime? LastStatusCheckUtc { get; set; }

    /// <summary>
    /// Gets or sets the date the marketplace status data were last fetched from Otto.
    /// </summary>
    public DateTime? MarketplaceStatusUtc { get; set; }

    /// <summary>
    /// Gets or sets the creation date.
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the update date.
    /// </summary>
    public DateTime UpdatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the product status.
    /// </summary>
    public OttoProductStatus Status
    {
        get => (OttoProductStatus)StatusId;
        set => StatusId = (int)value;
    }
}
