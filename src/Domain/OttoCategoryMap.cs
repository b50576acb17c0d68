using Nop.Core;

namespace MelveVo.Plugin.Marketplace.Otto.Domain;

/// <summary>
/// Represents the mapping of a shop category to an Otto category.
/// </summary>
public class OttoCategoryMap : BaseEntity
{
    /// <summary>
    /// Gets or sets the OTTO account identifier.
    /// </summary>
    public int AccountId { get; set; }

    /// <summary>
    /// Gets or sets the shop category identifier.
    /// </summary>
    public int CategoryId { get; set; }

    /// <summary>
    /// Gets or sets the Otto category code.
    /// </summary>
    public string OttoCategory { get; set; }
}
