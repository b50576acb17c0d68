// Stand-in for nopCommerce's Nop.Services.Stores.IStoreService: the store look-ups the plug-in calls.
using Nop.Core.Domain.Stores;

namespace Nop.Services.Stores;

/// <summary>
/// Store service
/// </summary>
public partial interface IStoreService
{
    /// <summary>Gets all stores in display order</summary>
    Task<IList<Store>> GetAllStoresAsync();

    /// <summary>Gets a store by identifier, or null</summary>
    Task<Store> GetStoreByIdAsync(int storeId);
}
