// Stand-in for nopCommerce's Nop.Services.Configuration.NopSettingsDefaults: the cache key of the
// settings the setting service reads.
using Nop.Core.Caching;

namespace Nop.Services.Configuration;

/// <summary>
/// Represents default values related to settings
/// </summary>
public static partial class NopSettingsDefaults
{
    /// <summary>
    /// Gets the key caching all settings
    /// </summary>
    public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.");
}
