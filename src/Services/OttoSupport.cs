/*
 * Small types of the services: the counters of a run, one variation prepared for a submission,
 * and the OTTO order states the reconciliation treats as open.
 */
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

/// <summary>
/// Represents the result of a task run or a manual run
/// </summary>
public class OttoRunResult
{
    /// <summary>
    /// Gets or sets the number of processed items
    /// </summary>
    public int Processed { get; set; }

    /// <summary>
    /// Gets or sets the number of items that succeeded
    /// </summary>
    public int Succeeded { get; set; }

    /// <summary>
    /// Gets or sets the number of items that failed
    /// </summary>
    public int Failed { get; set; }

    /// <summary>
    /// Gets or sets the number of skipped items
    /// </summary>
    public int Skipped { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether another run was busy, so this one did nothing
    /// </summary>
    public bool IsBusy { get; set; }

    /// <summary>
    /// Gets the error messages of the run (never null)
    /// </summary>
    public IList<string> Errors { get; } = new List<string>();
}

/// <summary>
/// Represents a product variation built for a submission, with the row it belongs to
/// </summary>
public class OttoPreparedVariation
{
    /// <summary>
    /// Gets or sets the product row
    /// </summary>
    public OttoProduct Row { get; set; }

    /// <summary>
    /// Gets or sets the variation to submit
    /// </summary>
    public ProductVariation Variation { get; set; }

    /// <summary>
    /// Gets or sets the hash of the variation data
    /// </summary>
    public string Hash { get; set; }

    /// <summary>
    /// Gets or sets the submitted price
    /// </summary>
    public decimal? Price { get; set; }
}

/// <summary>
/// Represents constants of OTTO orders
/// </summary>
public static class OttoOrderDefaults
{
    /// <summary>
    /// The values of <see cref="OttoOrder.OttoStatus"/> (as computed by
    /// <see cref="OttoManager.ComputeOttoStatus"/>) of orders that are still open on OTTO, so the
    /// reconciliation keeps checking them
    /// </summary>
    public static class Statuses
    {
        /// <summary>
        /// Accepted by OTTO, no position sent or cancelled yet
        /// </summary>
        public const string NotProcessed = "NotProcessed";

        /// <summary>
        /// Imported into the shop, some positions sent, others still open
        /// </summary>
        public const string PartlySent = "PartlySent";

        /// <summary>
        /// Imported into the shop, some positions cancelled, the others still open
        /// </summary>
        public const string PartlyCancelled = "PartlyCancelled";
    }
}
