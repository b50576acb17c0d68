/*
 * Plain mutable property bags with no logic, carrying a price result, the inputs for one variant
 * listing, and the built listing with its messages.
 */
using System.Collections.Generic;
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

public class OttoPriceInfo
{
    /// <summary>
    /// Nullable, so a missing price stays distinct from zero.
    /// </summary>
    public decimal? Amount { get; set; }
    public string Vat { get; set; }
    public decimal? Msrp { get; set; }
    public string Error { get; set; }
    public string Warning { get; set; }
}

public class OttoVariationContext
{
    public OttoAccount Account { get; set; }
    public Store Store { get; set; }
    public int LanguageId { get; set; }
    public OttoProduct Row { get; set; }
    public Product Product { get; set; }
    public ProductAttributeCombination Combination { get; set; }
    public string Category { get; set; }
    public CategoryGroup CategoryGroup { get; set; }
}

public class OttoVariationData
{
    public ProductVariation Variation { get; set; }
    /// <summary>
    /// Getter-only with an initializer, so it is never null and callers add to it rather than
    /// replace it.
    /// </summary>
    public IList<string> Warnings { get; } = new List<string>();
    public decimal? Price { get; set; }
    public string Error { get; set; }
}
