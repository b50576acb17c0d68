// Stand-in for nopCommerce's Nop.Core.Caching.IStaticCacheManager: the cache the plug-in and the stand-in services use
// (implemented in memory by MemoryStaticCacheManager).
namespace Nop.Core.Caching;

/// <summary>
/// Represents a manager for caching between HTTP requests (long term caching)
/// </summary>
public partial interface IStaticCacheManager
{
    /// <summary>Gets the cached value, or default when the key is not cached</summary>
    Task<T> GetAsync<T>(CacheKey key);

    /// <summary>Caches the value under the key for the key's cache time</summary>
    Task SetAsync<T>(CacheKey key, T data);

    /// <summary>Removes the value with the key (the parameters fill the key's placeholders)</summary>
    Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);

    /// <summary>Removes every value whose key starts with the prefix (the parameters fill its placeholders)</summary>
    Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);

    /// <summary>Creates a copy of the key with its placeholders filled, with the default cache time</summary>
    CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
}
