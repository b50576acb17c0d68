// Stand-in for nopCommerce's Nop.Services.Stores.StoreService: stores from the Store table.
using LinqToDB;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores;

/// <summary>
/// Store service
/// </summary>
public partial class StoreService : IStoreService
{
    #region Fields

    protected readonly IRepository<Store> _storeRepository;

    #endregion

    #region Ctor

    public StoreService(IRepository<Store> storeRepository)
    {
        _storeRepository = storeRepository;
    }

    #endregion

    #region Methods

    /// <summary>Gets all stores in display order</summary>
    public virtual async Task<IList<Store>> GetAllStoresAsync()
    {
        return await _storeRepository.Table
            .OrderBy(store => store.DisplayOrder)
            .ThenBy(store => store.Id)
            .ToListAsync();
    }

    /// <summary>Gets a store by identifier, or null</summary>
    public virtual async Task<Store> GetStoreByIdAsync(int storeId)
    {
        return storeId > 0 ? await _storeRepository.GetByIdAsync(storeId) : null;
    }

    #endregion
}
