// Stand-in for nopCommerce's Nop.Services.Localization.ILocalizationService: locale string resources,
// localized enums and localized entity properties.
using System.Linq.Expressions;
using Nop.Core;

namespace Nop.Services.Localization;

/// <summary>
/// Localization manager interface
/// </summary>
public partial interface ILocalizationService
{
    /// <summary>Gets the resource value for the working language, or the key when there is none</summary>
    Task<string> GetResourceAsync(string resourceKey);

    /// <summary>Gets the localized name of the enum value (resource "Enums.{full type name}.{value}")</summary>
    Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct, Enum;

    /// <summary>Gets the localized value of the entity's property</summary>
    Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
        int? languageId = null) where TEntity : BaseEntity;

    /// <summary>Adds or updates the resources (name → value) for the language, or for every language</summary>
    Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);

    /// <summary>Deletes the resources with the names, for the language or for every language</summary>
    Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null);

    /// <summary>Deletes the resources whose names start with the prefix, for the language or for every language</summary>
    Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
}
