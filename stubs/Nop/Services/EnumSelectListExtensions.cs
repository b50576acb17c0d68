// Stand-in for nopCommerce's enum extension ToSelectListAsync in the root Nop.Services namespace (where
// OttoAccountController, OttoLogController and OttoProductController find it).
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Services;

/// <summary>
/// Enum extensions
/// </summary>
public static class EnumSelectListExtensions
{
    /// <summary>
    /// Converts the enum's values to a select list whose texts are the localized enum names
    /// ("Enums.{full type name}.{value}") and whose values are the numbers
    /// </summary>
    /// <typeparam name="TEnum">Enum type</typeparam>
    /// <param name="enumObj">A value of the enum (selected when markCurrentAsSelected)</param>
    /// <param name="markCurrentAsSelected">Whether to select the given value</param>
    public static async Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true)
        where TEnum : struct, Enum
    {
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

        var items = new List<SelectListItem>();
        foreach (var value in Enum.GetValues<TEnum>().Distinct())
        {
            items.Add(new SelectListItem
            {
                Text = await localizationService.GetLocalizedEnumAsync(value),
                Value = Convert.ToInt32(value).ToString()
            });
        }

        object selectedValue = markCurrentAsSelected ? Convert.ToInt32(enumObj).ToString() : null;

        return new SelectList(items, nameof(SelectListItem.Value), nameof(SelectListItem.Text), selectedValue);
    }
}
