// Stand-in for nopCommerce's Nop.Services.Localization.LocalizationService: resources from the
// LocaleStringResource table for the working language (the first published language). The stand-in
// keeps no localized entity properties, so an entity's property is its own value in every language.
using System.Linq.Expressions;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Localization;

/// <summary>
/// Provides information about localization
/// </summary>
public partial class LocalizationService : ILocalizationService
{
    #region Fields

    protected readonly ILanguageService _languageService;
    protected readonly IRepository<LocaleStringResource> _lsrRepository;

    #endregion

    #region Ctor

    public LocalizationService(ILanguageService languageService,
        IRepository<LocaleStringResource> lsrRepository)
    {
        _languageService = languageService;
        _lsrRepository = lsrRepository;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets the working language identifier: the first published language (0 when there is none)
    /// </summary>
    protected virtual async Task<int> GetWorkingLanguageIdAsync()
    {
        return (await _languageService.GetAllLanguagesAsync()).FirstOrDefault()?.Id ?? 0;
    }

    /// <summary>
    /// Gets the identifiers of the given language, or of every language
    /// </summary>
    /// <param name="languageId">Language identifier; null for every language</param>
    protected virtual async Task<IList<int>> GetLanguageIdsAsync(int? languageId)
    {
        if (languageId.HasValue)
            return new List<int> { languageId.Value };

        return (await _languageService.GetAllLanguagesAsync(true)).Select(language => language.Id).ToList();
    }

    /// <summary>
    /// Gets the value of the resource (names compare case-insensitively), or null when there is none
    /// </summary>
    /// <param name="resourceKey">Resource name</param>
    /// <param name="languageId">Language identifier</param>
    protected virtual async Task<string> GetResourceValueAsync(string resourceKey, int languageId)
    {
        if (string.IsNullOrEmpty(resourceKey))
            return null;

        var name = resourceKey.Trim().ToLowerInvariant();

        return await _lsrRepository.Table
            .Where(resource => resource.LanguageId == languageId && resource.ResourceName.ToLower() == name)
            .Select(resource => resource.ResourceValue)
            .FirstOrDefaultAsync();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the resource value for the working language
    /// </summary>
    /// <param name="resourceKey">Resource name</param>
    /// <returns>The value, or the key itself when the resource does not exist</returns>
    public virtual async Task<string> GetResourceAsync(string resourceKey)
    {
        return await GetResourceValueAsync(resourceKey, await GetWorkingLanguageIdAsync()) ?? resourceKey;
    }

    /// <summary>
    /// Gets the localized name of the enum value from the resource "Enums.{full type name}.{value}"
    /// </summary>
    /// <param name="enumValue">Enum value</param>
    /// <param name="languageId">Language identifier; null for the working language</param>
    /// <returns>The resource value, or the value's name when the resource does not exist</returns>
    public virtual async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct, Enum
    {
        var resourceName = $"Enums.{typeof(TEnum)}.{enumValue}";
        var value = await GetResourceValueAsync(resourceName, languageId ?? await GetWorkingLanguageIdAsync());

        return string.IsNullOrEmpty(value) ? enumValue.ToString() : value;
    }

    /// <summary>
    /// Gets the localized value of the entity's property: the property's own value, as no localized
    /// values are kept
    /// </summary>
    /// <param name="entity">Entity</param>
    /// <param name="keySelector">Property selector</param>
    /// <param name="languageId">Language identifier</param>
    public virtual Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
        int? languageId = null) where TEntity : BaseEntity
    {
        ArgumentNullException.ThrowIfNull(entity);

        return Task.FromResult(keySelector.Compile()(entity));
    }

    /// <summary>
    /// Adds or updates the resources for the language, or for every language
    /// </summary>
    /// <param name="resources">Resource names and values</param>
    /// <param name="languageId">Language identifier; null for every language</param>
    public virtual async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
    {
        foreach (var id in await GetLanguageIdsAsync(languageId))
        {
            var existing = (await _lsrRepository.GetAllAsync(query => query.Where(resource => resource.LanguageId == id)))
                .GroupBy(resource => resource.ResourceName.ToLowerInvariant())
                .ToDictionary(group => group.Key, group => group.First());

            var toInsert = new List<LocaleStringResource>();
            var toUpdate = new List<LocaleStringResource>();

            foreach (var (name, value) in resources)
            {
                var key = name.Trim().ToLowerInvariant();

                if (existing.TryGetValue(key, out var resource))
                {
                    if (resource.ResourceValue == value)
                        continue;

                    resource.ResourceValue = value;
                    toUpdate.Add(resource);
                }
                else
                {
                    resource = new LocaleStringResource { LanguageId = id, ResourceName = name.Trim(), ResourceValue = value };
                    existing[key] = resource;
                    toInsert.Add(resource);
                }
            }

            if (toInsert.Any())
                await _lsrRepository.InsertAsync(toInsert, false);
            if (toUpdate.Any())
                await _lsrRepository.UpdateAsync(toUpdate, false);
        }
    }

    /// <summary>
    /// Deletes the resources with the names (case-insensitive)
    /// </summary>
    /// <param name="resourceNames">Resource names</param>
    /// <param name="languageId">Language identifier; null for every language</param>
    public virtual async Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null)
    {
        var names = resourceNames.Select(name => name.Trim().ToLowerInvariant()).Distinct().ToList();
        if (!names.Any())
            return;

        await _lsrRepository.DeleteAsync(resource => (!languageId.HasValue || resource.LanguageId == languageId.Value)
            && names.Contains(resource.ResourceName.ToLower()));
    }

    /// <summary>
    /// Deletes the resources whose names start with the prefix (case-insensitive)
    /// </summary>
    /// <param name="resourceNamePrefix">Resource name prefix</param>
    /// <param name="languageId">Language identifier; null for every language</param>
    public virtual async Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
    {
        if (string.IsNullOrEmpty(resourceNamePrefix))
            return;

        var prefix = resourceNamePrefix.Trim().ToLowerInvariant();

        await _lsrRepository.DeleteAsync(resource => (!languageId.HasValue || resource.LanguageId == languageId.Value)
            && resource.ResourceName.ToLower().StartsWith(prefix));
    }

    #endregion
}
