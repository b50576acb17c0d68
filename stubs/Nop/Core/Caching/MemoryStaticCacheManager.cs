// Stand-in for nopCommerce's memory cache manager: IStaticCacheManager over a process-wide dictionary with expiry.
using System.Collections.Concurrent;
using System.Globalization;

namespace Nop.Core.Caching;

/// <summary>
/// Represents an in-memory static cache manager
/// </summary>
public partial class MemoryStaticCacheManager : IStaticCacheManager
{
    #region Fields

    protected readonly ConcurrentDictionary<string, (object Value, DateTime ExpiresOnUtc)> _items = new(StringComparer.OrdinalIgnoreCase);

    #endregion

    #region Utilities

    /// <summary>Fills the placeholders of a key; entities stand for their identifiers</summary>
    protected static string FormatKey(string key, object[] parameters)
    {
        if (parameters == null || parameters.Length == 0)
            return key;

        var values = parameters.Select(parameter => parameter switch
        {
            BaseEntity entity => (object)entity.Id,
            IEnumerable<int> ids => string.Join(",", ids),
            _ => parameter
        }).ToArray();

        return string.Format(CultureInfo.InvariantCulture, key, values);
    }

    #endregion

    #region Methods

    /// <inheritdoc />
    public virtual CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        return new CacheKey(FormatKey(cacheKey.Key, cacheKeyParameters));
    }

    /// <inheritdoc />
    public virtual Task<T> GetAsync<T>(CacheKey key)
    {
        if (_items.TryGetValue(key.Key, out var item))
        {
            if (item.ExpiresOnUtc > DateTime.UtcNow && item.Value is T value)
                return Task.FromResult(value);

            // Expired entries stay in the dictionary until a read of their key or a removal drops
            // them, unlike nopCommerce's memory cache manager, whose IMemoryCache store evicts
            // expired entries on its own.
            if (item.ExpiresOnUtc <= DateTime.UtcNow)
                _items.TryRemove(key.Key, out _);
        }

        return Task.FromResult(default(T));
    }

    /// <inheritdoc />
    public virtual Task SetAsync<T>(CacheKey key, T data)
    {
        if (key.CacheTime > 0 && data != null)
            _items[key.Key] = (data, DateTime.UtcNow.AddMinutes(key.CacheTime));

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public virtual Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        _items.TryRemove(FormatKey(cacheKey.Key, cacheKeyParameters), out _);

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public virtual Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
    {
        var formatted = FormatKey(prefix, prefixParameters);
        foreach (var key in _items.Keys.Where(key => key.StartsWith(formatted, StringComparison.OrdinalIgnoreCase)).ToList())
            _items.TryRemove(key, out _);

        return Task.CompletedTask;
    }

    #endregion
}
