using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Tax;
using ProductAttribute = MelveVo.Plugin.Marketplace.Otto.Api.ProductAttribute;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

/// <summary>
/// Builds OTTO products and offers from nopCommerce data
/// </summary>
public class OttoProductBuilder
{
    #region Fields

    protected readonly ICurrencyService _currencyService;
    protected readonly ICustomerService _customerService;
    protected readonly ILanguageService _languageService;
    protected readonly ILocalizationService _localizationService;
    protected readonly IManufacturerService _manufacturerService;
    protected readonly IPictureService _pictureService;
    protected readonly IProductAttributeParser _productAttributeParser;
    protected readonly IProductAttributeService _productAttributeService;
    protected readonly IProductService _productService;
    protected readonly ISpecificationAttributeService _specificationAttributeService;
    protected readonly ITaxService _taxService;
    protected readonly IUrlRecordService _urlRecordService;
    protected readonly OttoCatalogService _catalogService;

    #endregion

    #region Ctor

    public OttoProductBuilder(ICurrencyService currencyService,
        ICustomerService customerService,
        ILanguageService languageService,
        ILocalizationService localizationService,
        IManufacturerService manufacturerService,
        IPictureService pictureService,
        IProductAttributeParser productAttributeParser,
        IProductAttributeService productAttributeService,
        IProductService productService,
        ISpecificationAttributeService specificationAttributeService,
        ITaxService taxService,
        IUrlRecordService urlRecordService,
        OttoCatalogService catalogService)
    {
        _currencyService = currencyService;
        _customerService = customerService;
        _languageService = languageService;
        _localizationService = localizationService;
        _manufacturerService = manufacturerService;
        _pictureService = pictureService;
        _productAttributeParser = productAttributeParser;
        _productAttributeService = productAttributeService;
        _productService = productService;
        _specificationAttributeService = specificationAttributeService;
        _taxService = taxService;
        _urlRecordService = urlRecordService;
        _catalogService = catalogService;
    }

    #endregion

    #region Identifiers

    /// <summary>
    /// Gets the key value for a product depending on the configured product key
    /// </summary>
    /// <param name="productKey">Product key mode</param>
    /// <param name="product">Product</param>
    /// <returns>Key value</returns>
    protected static string GetProductKeyValue(ProductKey productKey, Product product)
    {
        var value = productKey switch
        {
            ProductKey.Id => product.Id.ToString(CultureInfo.InvariantCulture),
            ProductKey.Gtin => product.Gtin,
            ProductKey.ManufacturerPartNumber => product.ManufacturerPartNumber,
            _ => product.Sku
        };

        return value?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Gets the key value for a combination
    /// </summary>
    /// <param name="productKey">Product key mode</param>
    /// <param name="combination">Combination</param>
    /// <returns>Key value</returns>
    protected static string GetCombinationKeyValue(ProductKey productKey, ProductAttributeCombination combination)
    {
        var value = productKey switch
        {
            ProductKey.Gtin => combination.Gtin,
            ProductKey.ManufacturerPartNumber => combination.ManufacturerPartNumber,
            ProductKey.Sku => combination.Sku,
            _ => null
        };

        return value?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Cleans an identifier (SKU / product reference)
    /// </summary>
    /// <param name="value">Value</param>
    /// <returns>Cleaned value</returns>
    protected static string CleanIdentifier(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        //remove control characters
        var cleaned = new string(value.Where(character => !char.IsControl(character)).ToArray()).Trim();

        if (cleaned.Length <= OttoDefaults.MaxSkuLength)
            return cleaned;

        return cleaned[..OttoDefaults.MaxSkuLength].Trim();
    }

    /// <summary>
    /// Cuts a text to a maximum length
    /// </summary>
    /// <param name="text">Text</param>
    /// <param name="maxLength">Maximum length</param>
    /// <returns>Cut text</returns>
    protected static string Cut(string text, int maxLength)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;

        text = text.Trim();

        if (text.Length <= maxLength)
            return text;

        return text[..maxLength].Trim();
    }

    /// <summary>
    /// Gets the gross price in EUR for a price in the primary store currency
    /// </summary>
    /// <param name="product">Product</param>
    /// <param name="price">Price in the primary store currency</param>
    /// <param name="eurCurrency">EUR currency</param>
    /// <returns>Gross price in EUR and the tax rate</returns>
    protected virtual async Task<(decimal GrossEur, decimal TaxRate)> GetGrossEurAsync(Product product, decimal price, Currency eurCurrency)
    {
        //include tax for the background task user
        var customer = await _customerService.GetOrCreateBackgroundTaskUserAsync();

        var (grossValue, taxRate) = await _taxService.GetProductPriceAsync(product, price, true, customer);
        grossValue = await _currencyService.ConvertFromPrimaryStoreCurrencyAsync(grossValue, eurCurrency);

        return (Math.Round(grossValue, 2, MidpointRounding.AwayFromZero), taxRate);
    }

    #endregion

    #region Content

    /// <summary>
    /// Strips all HTML from a text
    /// </summary>
    /// <param name="html">Html</param>
    /// <param name="keepLines">Keeps line breaks</param>
    /// <returns>Plain text</returns>
    public static string StripHtml(string html, bool keepLines = false)
    {
        if (string.IsNullOrWhiteSpace(html))
            return string.Empty;

        var value = html;

        if (keepLines)
        {
            //keep line breaks
            value = Regex.Replace(value, "<(br|p|div|li)\\b[^>]*>", "\n", RegexOptions.IgnoreCase);
        }

        value = Regex.Replace(value, "<[^>]+>", string.Empty);
        value = WebUtility.HtmlDecode(value);

        if (!keepLines)
            return Regex.Replace(value, "\\s+", " ").Trim();

        var lines = value.Split('\n')
            .Select(line => Regex.Replace(line, "\\s+", " ").Trim())
            .Where(line => line.Length > 0);

        return string.Join("\n", lines);
    }

    /// <summary>
    /// Normalizes an EAN / GTIN value
    /// </summary>
    /// <param name="gtin">GTIN value</param>
    /// <returns>Normalized EAN (null when not valid) and a validation error (null when valid)</returns>
    public static (string Ean, string Error) NormalizeEan(string gtin)
    {
        if (string.IsNullOrWhiteSpace(gtin))
            return (null, null);

        //only digits, remove spaces and dashes
        var digits = new string(gtin.Where(character => !char.IsWhiteSpace(character) && character != '-').ToArray());

        if (!digits.All(char.IsDigit))
            return (null, $"EAN “{gtin.Trim()}” is not valid (only digits are allowed).");

        //EAN-12 (UPC) is padded with a leading zero
        if (digits.Length == 12)
            digits = $"0{digits}";

        if (digits.Length != 8 && digits.Length != 13 && digits.Length != 14)
            return (null, $"EAN “{gtin.Trim()}” is not valid (EAN-8, EAN-13 or EAN-14 is required).");

        if (digits.StartsWith('2'))
            return (null, $"EAN “{digits}” is not allowed for OTTO (the range from 200.0000.0000 to 299.9999.9999 is excluded).");

        return (digits, null);
    }

    /// <summary>
    /// Compares two identifiers
    /// </summary>
    /// <param name="first">First value</param>
    /// <param name="second">Second value</param>
    /// <returns>True when the identifiers are the same</returns>
    public static bool IsSameIdentifier(string first, string second)
    {
        if (string.IsNullOrWhiteSpace(first) || string.IsNullOrWhiteSpace(second))
            return false;

        return string.Equals(first.Trim().TrimStart('0'), second.Trim().TrimStart('0'), StringComparison.InvariantCultureIgnoreCase);
    }

    #endregion

    #region Variations

    /// <summary>
    /// Computes the hash of a variation (product data / price)
    /// </summary>
    /// <param name="variation">Variation</param>
    /// <param name="account">Account</param>
    /// <returns>SHA256 hash</returns>
    public static string ComputeDataHash(ProductVariation variation, OttoAccount account)
    {
        //the price is tracked separately from the product data
        var pricing = variation.Pricing;
        variation.Pricing = null;

        var hashSource = JsonConvert.SerializeObject(variation, OttoHttpClient.SerializerSettings)
            + "|" + account.ShippingProfileId?.Trim() + "|" + GetProcessingTime(account);

        variation.Pricing = pricing;

        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(hashSource)));
    }

    /// <summary>
    /// Gets the uploaded processing time
    /// </summary>
    /// <param name="account">Account</param>
    /// <returns>Processing time</returns>
    public static string GetProcessingTime(OttoAccount account)
    {
        if (string.IsNullOrWhiteSpace(account.ProcessingTime))
            return OttoDefaults.DefaultProcessingTime;

        //a bare number of days goes out as an ISO 8601 duration
        var processingTime = account.ProcessingTime.Trim().ToUpperInvariant();
        return int.TryParse(processingTime, out var days) ? $"P{days}D" : processingTime;
    }

    /// <summary>
    /// Gets the name of the uploaded delivery profile
    /// </summary>
    /// <param name="account">Account</param>
    /// <returns>Delivery profile code</returns>
    public static string GetDeliveryProfile(OttoAccount account)
    {
        if (string.IsNullOrWhiteSpace(account.ShippingProfileId))
            return string.Empty;

        return $"{account.ShippingProfileId.Trim()}_{GetProcessingTime(account)}";
    }

    /// <summary>
    /// Gets the local product reference (prefix + product key value)
    /// </summary>
    /// <param name="account">Account</param>
    /// <param name="product">Product</param>
    /// <returns>Product reference (empty when the product key value is missing)</returns>
    public virtual string GetProductReference(OttoAccount account, Product product)
    {
        var value = GetProductKeyValue(account.ProductKey, product);

        return string.IsNullOrEmpty(value)
            ? string.Empty
            : CleanIdentifier(account.SkuPrefix?.Trim() + value);
    }

    /// <summary>
    /// Gets the OTTO SKU
    /// </summary>
    /// <param name="account">Account</param>
    /// <param name="product">Product</param>
    /// <param name="combination">Combination (null for the base product)</param>
    /// <returns>SKU (empty when the product key value is missing)</returns>
    public virtual string GetSku(OttoAccount account, Product product, ProductAttributeCombination combination = null)
    {
        var prefix = account.SkuPrefix?.Trim() ?? string.Empty;
        var productValue = GetProductKeyValue(account.ProductKey, product);

        if (combination is null)
        {
            return string.IsNullOrEmpty(productValue) ? string.Empty : CleanIdentifier(prefix + productValue);
        }

        var combinationValue = GetCombinationKeyValue(account.ProductKey, combination);

        if (!string.IsNullOrEmpty(combinationValue))
            return CleanIdentifier(prefix + combinationValue);

        //fallback: product key value + combination id
        return string.IsNullOrEmpty(productValue)
            ? string.Empty
            : CleanIdentifier($"{prefix}{productValue}-{combination.Id}");
    }

    /// <summary>
    /// Gets the normalized EAN of a combination (product GTIN for the base product)
    /// </summary>
    /// <param name="product">Product</param>
    /// <param name="combination">Combination (null for the base product)</param>
    /// <returns>Normalized EAN (null when not valid) and a validation error (null when valid)</returns>
    public virtual (string Ean, string Error) GetEan(Product product, ProductAttributeCombination combination)
    {
        var gtin = combination is null ? product.Gtin : combination.Gtin;

        return NormalizeEan(gtin);
    }

    /// <summary>
    /// Determines whether a product is available for OTTO
    /// </summary>
    /// <param name="product">Product</param>
    /// <returns>True when available</returns>
    public virtual bool IsAvailable(Product product)
    {
        if (product is null || product.Deleted || !product.Published || product.DisableBuyButton)
            return false;

        var utcNow = DateTime.UtcNow;

        if (product.AvailableStartDateTimeUtc.HasValue && product.AvailableStartDateTimeUtc.Value > utcNow)
            return false;

        if (product.AvailableEndDateTimeUtc.HasValue && product.AvailableEndDateTimeUtc.Value < utcNow)
            return false;

        return true;
    }

    /// <summary>
    /// Gets the price information
    /// </summary>
    /// <param name="account">Account</param>
    /// <param name="product">Product</param>
    /// <param name="combination">Combination (null for the base product)</param>
    /// <returns>Price information</returns>
    public virtual async Task<OttoPriceInfo> GetPriceAsync(OttoAccount account, Product product, ProductAttributeCombination combination)
    {
        var result = new OttoPriceInfo();

        var eurCurrency = await _currencyService.GetCurrencyByCodeAsync(OttoDefaults.CurrencyCode);

        if (eurCurrency is null)
        {
            result.Error = $"The {OttoDefaults.CurrencyCode} currency was not found in the store.";

            return result;
        }

        //combination price override
        var price = combination?.OverriddenPrice ?? product.Price;

        if (combination?.OverriddenPrice is null && !string.IsNullOrEmpty(combination?.AttributesXml))
        {
            //price adjustment of the combination attribute values
            foreach (var value in await _productAttributeParser.ParseProductAttributeValuesAsync(combination.AttributesXml))
            {
                price += value.PriceAdjustmentUsePercentage
                    ? product.Price * value.PriceAdjustment / 100
                    : value.PriceAdjustment;
            }
        }

        //apply the price markup (it is applied only to the OTTO price, the shop price stays unchanged)
        var priceMarkup = 1 + account.PriceMarkupPercent / 100;

        var (gross, taxRate) = await GetGrossEurAsync(product, price * priceMarkup, eurCurrency);

        if (gross <= 0)
        {
            result.Error = "The product price must be greater than 0.";

            return result;
        }

        result.Amount = gross;

        if (product.IsTaxExempt || taxRate == 0)
            result.Vat = OttoDefaults.VatFree;
        else if (taxRate == 7)
            result.Vat = OttoDefaults.VatReduced;
        else if (taxRate == 19)
            result.Vat = OttoDefaults.VatFull;
        else
        {
            result.Vat = OttoDefaults.VatFull;
            result.Warning = $"The tax rate {taxRate.ToString("", CultureInfo.InvariantCulture)} is not supported by OTTO (VAT category “STANDARD” was used and must be checked by a tax adviser).";
        }

        //MSRP - old price is the recommended retail price
        if (product.OldPrice > 0)
        {
            var (oldGross, _) = await GetGrossEurAsync(product, product.OldPrice * priceMarkup, eurCurrency);

            if (oldGross > gross)
                result.Msrp = oldGross;
        }

        return result;
    }

    /// <summary>
    /// Gets the allowed inventory quantity
    /// </summary>
    /// <param name="account">Account</param>
    /// <param name="product">Product</param>
    /// <param name="combination">Combination (null for the base product)</param>
    /// <param name="isCombinationRow">True when the variation row is a combination</param>
    /// <returns>Quantity</returns>
    public virtual async Task<int> GetQuantityAsync(OttoAccount account, Product product,
        ProductAttributeCombination combination, bool isCombinationRow)
    {
        if (!IsAvailable(product) || isCombinationRow && combination is null)
            return 0;

        var quantity = product.ManageInventoryMethod switch
        {
            ManageInventoryMethod.ManageStock =>
                await _productService.GetTotalStockQuantityAsync(product),
            ManageInventoryMethod.ManageStockByAttributes =>
                combination?.StockQuantity ?? 0,
            _ =>
                account.DefaultQuantity
        };

        //protected stock
        quantity -= Math.Max(0, account.QuantityReserve);

        //manual limit
        if (account.MaxQuantity > 0)
            quantity = Math.Min(quantity, account.MaxQuantity);

        return Math.Max(0, quantity);
    }

    #endregion

    #region Content - general

    /// <summary>
    /// Gets the language used for content from a store (default store language, when not set then the first stores language)
    /// </summary>
    /// <param name="store">Store (null for all stores)</param>
    /// <returns>Language Id (0 when not found)</returns>
    public virtual async Task<int> GetLanguageIdAsync(Store store)
    {
        if (store is null)
            return 0;

        if (store.DefaultLanguageId > 0)
            return store.DefaultLanguageId;

        return (await _languageService.GetAllLanguagesAsync(false, store.Id)).FirstOrDefault()?.Id ?? 0;
    }

    /// <summary>
    /// Gets the first product manufacturer name
    /// </summary>
    /// <param name="product">Product</param>
    /// <returns>Manufacturer name (empty when not found)</returns>
    public virtual async Task<string> GetBrandNameAsync(Product product)
    {
        var productManufacturer = (await _manufacturerService
            .GetProductManufacturersByProductIdAsync(product.Id, true))
            .OrderBy(item => item.DisplayOrder)
            .FirstOrDefault();

        if (productManufacturer is null)
            return string.Empty;

        var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(productManufacturer.ManufacturerId);

        return manufacturer?.Name?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Resolves the OTTO brand Id for a product
    /// </summary>
    /// <param name="account">Account</param>
    /// <param name="product">Product</param>
    /// <returns>Brand Id and a validation error (when the brand Id cannot be resolved)</returns>
    public virtual async Task<(string BrandId, string Error)> ResolveBrandAsync(OttoAccount account, Product product)
    {
        var brandName = await GetBrandNameAsync(product);

        if (!string.IsNullOrEmpty(brandName))
        {
            //manual mapping has the highest priority
            var mappedId = OttoManager.ParseMapping(account.BrandMapping)
                .FirstOrDefault(line => string.Equals(line.Key, brandName, StringComparison.InvariantCultureIgnoreCase))
                .Value;

            if (!string.IsNullOrEmpty(mappedId))
                return (mappedId, null);

            //look up the brand in the OTTO catalog
            var brandId = await _catalogService.FindBrandIdByNameAsync(account, brandName);

            if (!string.IsNullOrEmpty(brandId))
                return (brandId, null);
        }

        if (!string.IsNullOrWhiteSpace(account.DefaultBrandId))
            return (account.DefaultBrandId.Trim(), null);

        return (null, string.IsNullOrEmpty(brandName)
            ? "The product has no manufacturer and no default brand is configured."
            : $"The manufacturer “{brandName}” has no OTTO brand mapping and no default brand is configured.");
    }

    /// <summary>
    /// Gets the image URLs for a product and a combination (combination images first)
    /// </summary>
    /// <param name="product">Product</param>
    /// <param name="combination">Combination (null for the base product)</param>
    /// <param name="store">Store (used for the picture URLs)</param>
    /// <returns>Image URLs</returns>
    public virtual async Task<IList<string>> GetImageUrlsAsync(Product product, ProductAttributeCombination combination, Store store)
    {
        var storeLocation = string.IsNullOrWhiteSpace(store?.Url) ? null : store.Url.TrimEnd('/') + "/";

        var pictureIds = new List<int>();

        //combination pictures first
        if (combination is not null)
        {
            foreach (var combinationPicture in await _productAttributeService.GetProductAttributeCombinationPicturesAsync(combination.Id))
            {
                pictureIds.Add(combinationPicture.PictureId);
            }
        }

        //then the product pictures
        foreach (var picture in await _pictureService.GetPicturesByProductIdAsync(product.Id, OttoDefaults.MaxImages))
        {
            pictureIds.Add(picture.Id);
        }

        var urls = new List<string>();

        foreach (var pictureId in pictureIds.Distinct().Take(OttoDefaults.MaxImages))
        {
            var url = await _pictureService.GetPictureUrlAsync(pictureId, 0, false, storeLocation);
            if (!string.IsNullOrWhiteSpace(url))
                urls.Add(url);
        }

        return urls;
    }

    /// <summary>
    /// Splits a short description into OTTO bullet points
    /// </summary>
    /// <param name="shortDescription">Short description (can contain HTML)</param>
    /// <returns>Bullet points</returns>
    public virtual IList<string> GetBulletPoints(string shortDescription)
    {
        return StripHtml(shortDescription, true)
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(line => line.TrimStart('-', '*', '•', ' '))
            .Where(line => line.Length >= OttoDefaults.MinBulletPointLength)
            .Take(OttoDefaults.MaxBulletPoints)
            .Select(line => line.Length > OttoDefaults.MaxBulletPointLength
                ? line[..OttoDefaults.MaxBulletPointLength].Trim()
                : line)
            .ToList();
    }

    #endregion

    #region Content - attributes

    /// <summary>
    /// Gets the product attributes collected from attribute mapping, specifications and variant attributes
    /// </summary>
    /// <param name="account">Account</param>
    /// <param name="product">Product</param>
    /// <param name="combination">Combination (null for the base product)</param>
    /// <param name="languageId">Language Id for localization</param>
    /// <param name="group">Category group (attributes not defined in it are marked as additional)</param>
    /// <returns>Product attributes</returns>
    public virtual async Task<List<ProductAttribute>> GetAttributesAsync(OttoAccount account, Product product,
        ProductAttributeCombination combination, int languageId, CategoryGroup group)
    {
        //collected attribute values in order: mapped name -> values
        var result = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);
        var names = new List<string>();

        var mapping = OttoManager.ParseMapping(account.AttributeMapping)
            .GroupBy(line => line.Key, StringComparer.InvariantCultureIgnoreCase)
            .ToDictionary(lines => lines.Key, lines => lines.First().Value, StringComparer.InvariantCultureIgnoreCase);

        string MapName(string name)
        {
            return mapping.TryGetValue(name.Trim(), out var mappedName) ? mappedName : name.Trim();
        }

        void AddValue(string name, string value, bool replace)
        {
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(value))
                return;

            name = MapName(name);

            if (!result.TryGetValue(name, out var values) || replace)
            {
                if (values is null)
                    names.Add(name);

                values = new List<string>();
                result[name] = values;
            }

            if (!values.Contains(value.Trim(), StringComparer.InvariantCultureIgnoreCase))
                values.Add(value.Trim());
        }

        //specification attributes
        foreach (var specificationAttribute in await _specificationAttributeService.GetProductSpecificationAttributesAsync(product.Id))
        {
            var option = await _specificationAttributeService.GetSpecificationAttributeOptionByIdAsync(specificationAttribute.SpecificationAttributeOptionId);

            if (option is null)
                continue;

            var attribute = await _specificationAttributeService.GetSpecificationAttributeByIdAsync(option.SpecificationAttributeId);

            if (attribute is null)
                continue;

            string value = specificationAttribute.AttributeType switch
            {
                SpecificationAttributeType.Option => await _localizationService.GetLocalizedAsync(option, item => item.Name, languageId),
                SpecificationAttributeType.CustomText => await _localizationService.GetLocalizedAsync(specificationAttribute, item => item.CustomValue, languageId),
                SpecificationAttributeType.CustomHtmlText => StripHtml(await _localizationService.GetLocalizedAsync(specificationAttribute, item => item.CustomValue, languageId)),
                _ => null
            };

            AddValue(await _localizationService.GetLocalizedAsync(attribute, item => item.Name, languageId), value, false);
        }

        //variant attributes - overwrite the specification attribute values
        if (!string.IsNullOrWhiteSpace(combination?.AttributesXml))
        {
            var variantValueNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var value in await _productAttributeParser.ParseProductAttributeValuesAsync(combination.AttributesXml))
            {
                var productAttributeMapping = await _productAttributeService.GetProductAttributeMappingByIdAsync(value.ProductAttributeMappingId);

                if (productAttributeMapping is null)
                    continue;

                var productAttribute = await _productAttributeService.GetProductAttributeByIdAsync(productAttributeMapping.ProductAttributeId);

                if (productAttribute is null)
                    continue;

                var name = await _localizationService.GetLocalizedAsync(productAttribute, item => item.Name, languageId);
                var val = await _localizationService.GetLocalizedAsync(value, item => item.Name, languageId);

                name ??= string.Empty;

                AddValue(name, val, variantValueNames.Add(MapName(name)));
            }
        }

        //attributes not defined in the category group are marked as additional
        var definedNames = new HashSet<string>(group?.Attributes?.Select(definition => definition.Name)
            .Where(name => !string.IsNullOrWhiteSpace(name)) ?? Array.Empty<string>(), StringComparer.InvariantCultureIgnoreCase);

        return names.Select(name => new ProductAttribute
        {
            Name = name,
            Values = result[name],
            Additional = group is not null && !definedNames.Contains(name) ? true : null
        }).ToList();
    }

    #endregion

    /// <summary>
    /// Prepares the payload of a variation row
    /// </summary>
    /// <param name="context">Preparation context</param>
    /// <returns>Variation data, the preparation error is returned when the row cannot be uploaded</returns>
    public virtual async Task<OttoVariationData> PrepareVariationAsync(OttoVariationContext context)
    {
        var account = context.Account;
        var product = context.Product;
        var result = new OttoVariationData();

        //EAN is required
        var (ean, eanError) = GetEan(product, context.Combination);

        if (string.IsNullOrEmpty(ean))
        {
            result.Error = eanError ?? "The EAN (GTIN) is required.";

            return result;
        }

        //brand
        var (brandId, brandError) = await ResolveBrandAsync(account, product);

        if (string.IsNullOrEmpty(brandId))
        {
            result.Error = brandError;

            return result;
        }

        //price
        var price = await GetPriceAsync(account, product, context.Combination);

        if (price.Amount is null)
        {
            result.Error = price.Error;

            return result;
        }

        if (!string.IsNullOrEmpty(price.Warning))
            result.Warnings.Add(price.Warning);

        //product description
        var productDescription = new ProductDescription
        {
            Category = context.Category,
            BrandId = brandId
        };

        productDescription.ProductLine = Cut(await _localizationService.GetLocalizedAsync(product, item => item.Name, context.LanguageId), OttoDefaults.MaxProductLineLength);

        //deep link URL
        if (!string.IsNullOrWhiteSpace(context.Store?.Url))
        {
            var seName = await _urlRecordService.GetSeNameAsync(product, context.LanguageId);

            if (!string.IsNullOrWhiteSpace(seName))
                productDescription.ProductUrl = $"{context.Store.Url.TrimEnd('/')}/{seName}";
        }

        //description
        if (account.IncludeDescription)
        {
            var description = await _localizationService.GetLocalizedAsync(product, item => item.FullDescription, context.LanguageId);

            if (!string.IsNullOrWhiteSpace(description))
            {
                //too long descriptions are stripped of HTML and cut
                productDescription.Description = description.Trim().Length < OttoDefaults.MaxDescriptionLength
                    ? description.Trim()
                    : Cut(StripHtml(description), OttoDefaults.DescriptionCutLength);
            }

            //bullet points
            var bulletPointSource = await _localizationService.GetLocalizedAsync(product, item => item.ShortDescription, context.LanguageId);

            var bulletPoints = GetBulletPoints(bulletPointSource);

            if (bulletPoints.Any())
                productDescription.BulletPoints = bulletPoints.ToList();
        }

        //product attributes
        var attributes = await GetAttributesAsync(account, product, context.Combination, context.LanguageId, context.CategoryGroup);

        if (attributes.Any())
            productDescription.Attributes = attributes;

        //media assets
        var mediaAssets = new List<MediaAsset>();

        if (account.IncludeImages)
        {
            foreach (var imageUrl in await GetImageUrlsAsync(product, context.Combination, context.Store))
            {
                mediaAssets.Add(new MediaAsset { Type = OttoDefaults.MediaAssetTypeImage, Location = imageUrl });
            }

            if (!mediaAssets.Any())
            {
                result.Error = "No product image is available.";

                return result;
            }
        }

        //product compliance (safety information)
        var compliance = new ProductCompliance();

        if (!string.IsNullOrWhiteSpace(account.ProductSafetyName) && !string.IsNullOrWhiteSpace(account.ProductSafetyAddress))
        {
            compliance.ProductSafety = new ProductSafety
            {
                Addresses = new List<ProductSafetyAddress>
                {
                    new()
                    {
                        Name = account.ProductSafetyName.Trim(),
                        Address = account.ProductSafetyAddress.Trim(),
                        RegionCode = OttoDefaults.RegionCode,
                        Email = string.IsNullOrWhiteSpace(account.ProductSafetyEmail) ? null : account.ProductSafetyEmail.Trim(),
                        Url = string.IsNullOrWhiteSpace(account.ProductSafetyUrl) ? null : account.ProductSafetyUrl.Trim(),
                        Phone = string.IsNullOrWhiteSpace(account.ProductSafetyPhone) ? null : account.ProductSafetyPhone.Trim(),
                        Roles = new List<string> { OttoDefaults.ProductSafetyRoleDistributor }
                    }
                }
            };
        }

        //manufacturer part number
        var manufacturerPartNumber = CleanIdentifier(context.Combination?.ManufacturerPartNumber);

        if (string.IsNullOrEmpty(manufacturerPartNumber))
            manufacturerPartNumber = CleanIdentifier(product.ManufacturerPartNumber);

        result.Variation = new ProductVariation
        {
            ProductReference = context.Row.ProductReference,
            Sku = context.Row.Sku,
            Ean = ean,
            Mpn = string.IsNullOrEmpty(manufacturerPartNumber) ? null : manufacturerPartNumber,
            ProductDescription = productDescription,
            MediaAssets = mediaAssets,
            Pricing = new Pricing
            {
                StandardPrice = new MonetaryAmount { Amount = price.Amount.Value, Currency = OttoDefaults.CurrencyCode },
                Vat = price.Vat,
                Msrp = price.Msrp.HasValue ? new MonetaryAmount { Amount = price.Msrp.Value, Currency = OttoDefaults.CurrencyCode } : null
            },
            Compliance = compliance
        };

        result.Price = price.Amount;

        return result;
    }
}
