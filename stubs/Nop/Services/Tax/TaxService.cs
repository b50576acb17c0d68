// Stand-in for nopCommerce's Nop.Services.Tax.TaxService with a fixed rate per tax category: the rate (percent) of the product's tax category is the setting "tax.taxcategory.{id}.rate" (store 0); no setting means 0.
using System.Globalization;
using LinqToDB;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Nop.Services.Tax;

/// <summary>
/// Tax service
/// </summary>
public partial class TaxService : ITaxService
{
    #region Constants

    /// <summary>Gets the setting name holding the rate of a tax category ({0}: tax category identifier)</summary>
    public const string TaxRateSettingName = "tax.taxcategory.{0}.rate";

    #endregion

    #region Fields

    protected readonly IRepository<Setting> _settingRepository;

    #endregion

    #region Ctor

    public TaxService(IRepository<Setting> settingRepository)
    {
        _settingRepository = settingRepository;
    }

    #endregion

    #region Utilities

    /// <summary>Gets the rate (percent) of a tax category</summary>
    protected virtual async Task<decimal> GetTaxRateAsync(int taxCategoryId)
    {
        if (taxCategoryId <= 0)
            return decimal.Zero;

        var name = string.Format(CultureInfo.InvariantCulture, TaxRateSettingName, taxCategoryId);
        var value = await _settingRepository.Table
            .Where(setting => setting.Name == name && setting.StoreId == 0)
            .Select(setting => setting.Value)
            .FirstOrDefaultAsync();

        return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var rate) ? rate : decimal.Zero;
    }

    #endregion

    #region Methods

    /// <summary>Gets the price of a product with or without tax, and the tax rate (percent)</summary>
    public virtual async Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price, bool includingTax, Customer customer)
    {
        ArgumentNullException.ThrowIfNull(product);

        var taxRate = product.IsTaxExempt || customer?.IsTaxExempt == true
            ? decimal.Zero
            : await GetTaxRateAsync(product.TaxCategoryId);

        var result = includingTax ? price * (1 + taxRate / 100) : price;

        return (result, taxRate);
    }

    #endregion
}
