// Stand-in for nopCommerce's enum extension ToSelectListAsync as found through the Nop.Services.Extensions
// namespace (OttoOrderController, OttoMarketplaceController); the same conversion as the root one.
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Nop.Services.Extensions;

/// <summary>
/// Enum extensions
/// </summary>
public static class EnumSelectListExtensions
{
    /// <summary>
    /// Converts the enum's values to a select list with localized texts and numeric values
    /// </summary>
    /// <typeparam name="TEnum">Enum type</typeparam>
    /// <param name="enumObj">A value of the enum (selected when markCurrentAsSelected)</param>
    /// <param name="markCurrentAsSelected">Whether to select the given value</param>
    public static Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true)
        where TEnum : struct, Enum
    {
        return global::Nop.Services.EnumSelectListExtensions.ToSelectListAsync(enumObj, markCurrentAsSelected);
    }
}
