// Stand-in for nopCommerce's Nop.Services.Configuration.ISettingService: settings classes loaded from and
// saved to the Setting table (one row per property, named "classname.property").
using System.Linq.Expressions;
using Nop.Core.Configuration;

namespace Nop.Services.Configuration;

/// <summary>
/// Setting service interface
/// </summary>
public partial interface ISettingService
{
    /// <summary>Loads the settings class for the store</summary>
    Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();

    /// <summary>Loads the settings class of the type for the store</summary>
    Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);

    /// <summary>Saves every property of the settings class for the store</summary>
    Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();

    /// <summary>Saves one property of the settings class for the store</summary>
    Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
        int storeId = 0, bool clearCache = true) where T : ISettings, new();

    /// <summary>Deletes every stored property of the settings class (all stores)</summary>
    Task DeleteSettingAsync<T>() where T : ISettings, new();

    /// <summary>Clears the settings cache</summary>
    Task ClearCacheAsync();
}
