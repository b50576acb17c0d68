// Stand-in for nopCommerce's Nop.Core.Caching.CacheKey: a cache key (a format string until prepared) and its cache time.
namespace Nop.Core.Caching;

/// <summary>
/// Represents a key of a cached item
/// </summary>
public partial class CacheKey
{
    /// <summary>
    /// Initializes a new instance of the key
    /// </summary>
    /// <param name="key">Key (may hold {0}, {1}... placeholders filled when the key is prepared)</param>
    public CacheKey(string key)
    {
        Key = key;
    }

    /// <summary>Gets or sets the key</summary>
    public string Key { get; protected set; }

    /// <summary>Gets or sets the cache time in minutes (0 or less: not cached)</summary>
    public int CacheTime { get; set; } = NopCachingDefaults.DefaultCacheTime;
}

/// <summary>
/// Caching default values
/// </summary>
public static partial class NopCachingDefaults
{
    /// <summary>Gets the default cache time in minutes</summary>
    public static int DefaultCacheTime => 60;
}
