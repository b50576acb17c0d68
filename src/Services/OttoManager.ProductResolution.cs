/*
 * Resolves an Otto order position to a shop product and, where one matched, an attribute
 * combination. It tries four stages in turn: the account's stored article mapping, then the EAN
 * against product and combination GTINs, then the account's configured identifier key with an
 * optional prefix removed, and finally a placeholder product. A stage returns as soon as its
 * product passes IsValidOrderProduct; otherwise the next stage runs. When nothing matches, the
 * account's unknown-product behaviour decides between one shared virtual product, skipping the
 * order with a null pair, or a per-article unpublished product that is also logged.
 */
using System.Globalization;
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

public partial class OttoManager
{
    /// <summary>
    /// Returns (null, null) only for SkipOrder. The combination is null unless a combination was
    /// matched or the mapping carried a CombinationId above zero.
    /// </summary>
    private async Task<(Product, ProductAttributeCombination)> ResolveProductAsync(
        PositionItem item,
        OttoAccount account)
    {
        // Missing product data becomes an empty string, so later lookups and string building never
        // see null. An empty article number is still passed to the mapping query.
        var ottoProductNo = item.Product?.Sku?.Trim() ?? string.Empty;
        var ottoEan = item.Product?.Ean?.Trim() ?? string.Empty;

        // 1. Mapping (otto_product) by Otto article number
        var mapping = await _ottoProductService.GetOttoProductBySkuAsync(account.Id, ottoProductNo);

        // A mapping flagged by IsSkippedProductMarker, or one whose product fails
        // IsValidOrderProduct, falls through to the EAN search instead of ending resolution.
        if (mapping is not null && !IsSkippedProductMarker(mapping))
        {
            var mappedProduct = await _productService.GetProductByIdAsync(mapping.ProductId);

            if (IsValidOrderProduct(mappedProduct))
            {
                var mappedCombination = mapping.CombinationId > 0
                    ? await _productAttributeService.GetProductAttributeCombinationByIdAsync(mapping.CombinationId)
                    : null;

                return (mappedProduct, mappedCombination);
            }
        }

        // 2. EAN fallback on Product.Gtin and ProductAttributeCombination.Gtin
        Product product = null;
        ProductAttributeCombination combination = null;

        if (!string.IsNullOrEmpty(ottoEan))
        {
            // Only non-deleted simple products match here. Ordering by Id makes the lowest Id win
            // when several products share the GTIN.
            product = await _productRepository.Table
                .Where(p => !p.Deleted && p.ProductTypeId == (int)ProductType.SimpleProduct && p.Gtin == ottoEan)
                .OrderBy(p => p.Id)
                .FirstOrDefaultAsync();

            if (IsValidOrderProduct(product))
            {
                return (product, null);
            }

            // This combination query has no deleted filter. The owning product is loaded and
            // validated instead, so a combination whose product is invalid is passed over.
            combination = await _productAttributeCombinationRepository.Table
                .Where(c => c.Gtin == ottoEan)
                .OrderBy(c => c.Id)
                .FirstOrDefaultAsync();

            if (combination is not null)
            {
                product = await _productService.GetProductByIdAsync(combination.ProductId);

                if (IsValidOrderProduct(product))
                {
                    return (product, combination);
                }
            }
        }

        // 3. Identifier lookup by key
        var key = ottoProductNo;
        var prefix = account.SkuPrefix?.Trim();

        // For example, prefix "AB-" and article number "ab-1234" give the key "1234", because the
        // prefix check ignores case.
        if (!string.IsNullOrEmpty(prefix) && key.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
        {
            key = key[prefix.Length..];
        }

        if (!string.IsNullOrEmpty(key))
        {
            product = null;
            combination = null;

            switch (account.ProductKey)
            {
                case ProductKey.Id:
                    // A non-numeric key leaves product null. The Id case in the second switch does
                    // nothing, so Id keys never match combinations.
                    if (int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var productId))
                    {
                        product = await _productService.GetProductByIdAsync(productId);
                    }

                    break;
                case ProductKey.Gtin:
                    product = await _productRepository.Table
                        .Where(p => !p.Deleted && p.Gtin == key)
                        .OrderBy(p => p.Id)
                        .FirstOrDefaultAsync();
                    break;
                case ProductKey.ManufacturerPartNumber:
                    product = await _productRepository.Table
                        .Where(p => !p.Deleted && p.ManufacturerPartNumber == key)
                        .OrderBy(p => p.Id)
                        .FirstOrDefaultAsync();
                    break;
                // Covers the SKU key and any other ProductKey value. The second switch follows the
                // same rule.
                default:
                    product = await _productService.GetProductBySkuAsync(key);
                    break;
            }

            if (IsValidOrderProduct(product))
            {
                return (product, null);
            }

            // Runs only when no valid product was found directly, so a product match always takes
            // precedence over a combination match for the same key.
            switch (account.ProductKey)
            {
                case ProductKey.Id:
                    break;
                case ProductKey.Gtin:
                    combination = await _productAttributeCombinationRepository.Table
                        .Where(c => c.Gtin == key)
                        .OrderBy(c => c.Id)
                        .FirstOrDefaultAsync();
                    break;
                case ProductKey.ManufacturerPartNumber:
                    combination = await _productAttributeCombinationRepository.Table
                        .Where(c => c.ManufacturerPartNumber == key)
                        .OrderBy(c => c.Id)
                        .FirstOrDefaultAsync();
                    break;
                default:
                    combination = await _productAttributeService.GetProductAttributeCombinationBySkuAsync(key);
                    break;
            }

            if (combination is not null)
            {
                product = await _productService.GetProductByIdAsync(combination.ProductId);

                if (IsValidOrderProduct(product))
                {
                    return (product, combination);
                }
            }
        }

        // 4. Auto-create unpublished product
        var unknownSku = $"{OttoDefaults.UnknownProductSkuPrefix}{ottoProductNo}";
        // Looking up the prefixed SKU first means a later order for the same unknown article
        // reuses the product created earlier instead of inserting another one.
        product = await _productService.GetProductBySkuAsync(unknownSku);

        if (IsValidOrderProduct(product))
        {
            return (product, null);
        }

        switch (account.UnknownProductBehaviour)
        {
            case UnknownProductBehaviour.UseOneVirtualProduct:
                unknownSku = OttoDefaults.VirtualProductSku;
                product = await _productService.GetProductBySkuAsync(unknownSku);

                if (IsValidOrderProduct(product))
                {
                    return (product, null);
                }

                // All unmatched articles share this single product, created at zero price only
                // when none valid exists yet.
                product = CreateUnpublishedProduct(unknownSku, OttoDefaults.VirtualProductName, decimal.Zero);
                await _productService.InsertProductAsync(product);

                return (product, null);
            case UnknownProductBehaviour.SkipOrder:
                return (null, null);
            default:
                // Uses the Otto title when present. With an empty article number, Trim removes the
                // trailing space from the fallback name.
                var unknownName = string.IsNullOrWhiteSpace(item.Product?.ProductTitle)
                    ? $"Unknown product {ottoProductNo}".Trim()
                    : item.Product.ProductTitle.Trim();

                // The price is the net computed by GetNet from the unit gross and the item's VAT
                // rate. The default rate is used when the VAT rate is absent.
                product = CreateUnpublishedProduct(unknownSku, unknownName, GetNet(GetUnitGross(item), item.Product?.VatRate ?? default));
                // An empty EAN is stored as a null GTIN rather than an empty one.
                product.Gtin = string.IsNullOrEmpty(ottoEan) ? null : ottoEan;

                await _productService.InsertProductAsync(product);

                // Logged after insertion so the entry can carry the new product's Id alongside the
                // article number.
                await _logService.LogAsync(
                    account,
                    OttoLogType.Order,
                    OttoLogLevel.Info,
                    $"Unknown product auto-created: otto_prd_no={ottoProductNo}, ean={ottoEan}, title={unknownName}. Product created unpublished.", null, 0, product.Id, ottoProductNo);

                return (product, null);
        }
    }
}
