// Stand-in for nopCommerce's Nop.Services.Configuration.SettingService: one Setting row per property of a
// settings class, named "classname.property" in lower case, per store (0 = every store); values are
// converted with the type's TypeDescriptor converter (enums by name, lists comma-separated).
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Configuration;

/// <summary>
/// Setting manager
/// </summary>
public partial class SettingService : ISettingService
{
    #region Fields

    protected readonly IRepository<Setting> _settingRepository;
    protected readonly IStaticCacheManager _staticCacheManager;

    #endregion

    #region Ctor

    public SettingService(IRepository<Setting> settingRepository,
        IStaticCacheManager staticCacheManager)
    {
        _settingRepository = settingRepository;
        _staticCacheManager = staticCacheManager;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Gets all stored settings (cached): lower-cased name → store identifier → value
    /// </summary>
    protected virtual async Task<Dictionary<string, Dictionary<int, string>>> GetAllSettingsDictionaryAsync()
    {
        var cacheKey = NopSettingsDefaults.SettingsAllAsDictionaryCacheKey;
        var dictionary = await _staticCacheManager.GetAsync<Dictionary<string, Dictionary<int, string>>>(cacheKey);
        if (dictionary != null)
            return dictionary;

        dictionary = (await _settingRepository.GetAllAsync(query => query.OrderBy(setting => setting.Id)))
            .GroupBy(setting => setting.Name.Trim().ToLowerInvariant())
            .ToDictionary(group => group.Key, group => group
                .GroupBy(setting => setting.StoreId)
                .ToDictionary(byStore => byStore.Key, byStore => byStore.Last().Value));

        await _staticCacheManager.SetAsync(cacheKey, dictionary);

        return dictionary;
    }

    /// <summary>
    /// Gets the setting key of a property of a settings class
    /// </summary>
    /// <param name="settingsType">Settings class</param>
    /// <param name="propertyName">Property name</param>
    protected virtual string GetSettingKey(Type settingsType, string propertyName)
    {
        return $"{settingsType.Name}.{propertyName}".Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Gets the properties of a settings class that are stored (public, readable and writable)
    /// </summary>
    /// <param name="settingsType">Settings class</param>
    protected virtual IEnumerable<PropertyInfo> GetSettingProperties(Type settingsType)
    {
        return settingsType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(property => property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0);
    }

    /// <summary>
    /// Gets the element type when the type is List&lt;T&gt; or IList&lt;T&gt;, else null
    /// </summary>
    /// <param name="type">Type</param>
    protected virtual Type GetListElementType(Type type)
    {
        if (!type.IsGenericType)
            return null;

        var definition = type.GetGenericTypeDefinition();

        return definition == typeof(List<>) || definition == typeof(IList<>) ? type.GetGenericArguments()[0] : null;
    }

    /// <summary>
    /// Converts a value to its stored text
    /// </summary>
    /// <param name="type">Value type</param>
    /// <param name="value">Value</param>
    protected virtual string ConvertToString(Type type, object value)
    {
        if (value == null)
            return string.Empty;

        var elementType = GetListElementType(type);
        if (elementType != null)
            return string.Join(",", ((IEnumerable)value).Cast<object>().Select(item => ConvertToString(elementType, item)));

        return TypeDescriptor.GetConverter(type).ConvertToInvariantString(value) ?? string.Empty;
    }

    /// <summary>
    /// Converts stored text to a value of the type
    /// </summary>
    /// <param name="type">Value type</param>
    /// <param name="value">Stored text</param>
    /// <param name="result">Converted value</param>
    /// <returns>Whether the text could be converted</returns>
    protected virtual bool TryConvertFromString(Type type, string value, out object result)
    {
        result = null;

        var elementType = GetListElementType(type);
        if (elementType != null)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var part in value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (!TryConvertFromString(elementType, part, out var item))
                    return false;

                list.Add(item);
            }

            result = list;
            return true;
        }

        var converter = TypeDescriptor.GetConverter(type);
        if (!converter.CanConvertFrom(typeof(string)))
            return false;

        try
        {
            result = converter.ConvertFromInvariantString(value);
            return true;
        }
        catch (Exception exception) when (exception is FormatException or NotSupportedException or ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Inserts or updates the setting row of the key for the store
    /// </summary>
    /// <param name="type">Value type</param>
    /// <param name="key">Setting key (lower case)</param>
    /// <param name="value">Value</param>
    /// <param name="storeId">Store identifier</param>
    /// <param name="clearCache">Whether to clear the settings cache</param>
    protected virtual async Task SetSettingAsync(Type type, string key, object value, int storeId, bool clearCache)
    {
        var text = ConvertToString(type, value);

        var setting = (await _settingRepository.GetAllAsync(query =>
                query.Where(item => item.StoreId == storeId && item.Name.ToLower() == key)))
            .FirstOrDefault();

        if (setting == null)
        {
            await _settingRepository.InsertAsync(new Setting { Name = key, Value = text, StoreId = storeId }, false);
        }
        else if (setting.Value != text)
        {
            setting.Value = text;
            await _settingRepository.UpdateAsync(setting, false);
        }

        if (clearCache)
            await ClearCacheAsync();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Loads the settings class for the store
    /// </summary>
    /// <typeparam name="T">Settings class</typeparam>
    /// <param name="storeId">Store identifier; values stored for store 0 apply to every store</param>
    public virtual async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
    {
        return (T)await LoadSettingAsync(typeof(T), storeId);
    }

    /// <summary>
    /// Loads the settings class of the type for the store: properties without a stored (or convertible)
    /// value keep the class's defaults
    /// </summary>
    /// <param name="type">Settings class</param>
    /// <param name="storeId">Store identifier; values stored for store 0 apply to every store</param>
    public virtual async Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
    {
        var settings = Activator.CreateInstance(type);
        var allSettings = await GetAllSettingsDictionaryAsync();

        foreach (var property in GetSettingProperties(type))
        {
            if (!allSettings.TryGetValue(GetSettingKey(type, property.Name), out var byStore))
                continue;

            if (!byStore.TryGetValue(storeId, out var value) && (storeId == 0 || !byStore.TryGetValue(0, out value)))
                continue;

            if (value == null || !TryConvertFromString(property.PropertyType, value, out var propertyValue))
                continue;

            property.SetValue(settings, propertyValue);
        }

        return settings as ISettings;
    }

    /// <summary>
    /// Saves every property of the settings class for the store
    /// </summary>
    /// <typeparam name="T">Settings class</typeparam>
    /// <param name="settings">Settings</param>
    /// <param name="storeId">Store identifier</param>
    public virtual async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
    {
        foreach (var property in GetSettingProperties(typeof(T)))
            await SetSettingAsync(property.PropertyType, GetSettingKey(typeof(T), property.Name), property.GetValue(settings), storeId, false);

        await ClearCacheAsync();
    }

    /// <summary>
    /// Saves one property of the settings class for the store
    /// </summary>
    /// <typeparam name="T">Settings class</typeparam>
    /// <typeparam name="TPropType">Property type</typeparam>
    /// <param name="settings">Settings</param>
    /// <param name="keySelector">Property selector</param>
    /// <param name="storeId">Store identifier</param>
    /// <param name="clearCache">Whether to clear the settings cache</param>
    public virtual async Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
        int storeId = 0, bool clearCache = true) where T : ISettings, new()
    {
        if (keySelector.Body is not MemberExpression { Member: PropertyInfo property })
            throw new ArgumentException($"Expression '{keySelector}' does not select a property", nameof(keySelector));

        await SetSettingAsync(typeof(TPropType), GetSettingKey(typeof(T), property.Name), keySelector.Compile()(settings), storeId, clearCache);
    }

    /// <summary>
    /// Deletes every stored property of the settings class (all stores)
    /// </summary>
    /// <typeparam name="T">Settings class</typeparam>
    public virtual async Task DeleteSettingAsync<T>() where T : ISettings, new()
    {
        var keys = GetSettingProperties(typeof(T)).Select(property => GetSettingKey(typeof(T), property.Name)).ToList();

        await _settingRepository.DeleteAsync(setting => keys.Contains(setting.Name.ToLower()));
        await ClearCacheAsync();
    }

    /// <summary>
    /// Clears the settings cache
    /// </summary>
    public virtual async Task ClearCacheAsync()
    {
        await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);
    }

    #endregion
}
