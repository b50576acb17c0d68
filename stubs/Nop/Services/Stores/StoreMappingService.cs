// Stand-in for nopCommerce's Nop.Services.Stores.StoreMappingService: an entity limited to stores is available in the stores of its StoreMapping rows (EntityName = the entity's class name).
using LinqToDB;
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores;

/// <summary>
/// Store mapping service
/// </summary>
public partial class StoreMappingService : IStoreMappingService
{
    #region Fields

    protected readonly IRepository<StoreMapping> _storeMappingRepository;

    #endregion

    #region Ctor

    public StoreMappingService(IRepository<StoreMapping> storeMappingRepository)
    {
        _storeMappingRepository = storeMappingRepository;
    }

    #endregion

    #region Methods

    /// <summary>Limits a query to the entities available in the store (0: no limit)</summary>
    public virtual Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId)
        where TEntity : BaseEntity, IStoreMappingSupported
    {
        ArgumentNullException.ThrowIfNull(query);

        if (storeId <= 0)
            return Task.FromResult(query);

        var entityName = typeof(TEntity).Name;
        var mappings = _storeMappingRepository.Table;

        return Task.FromResult(query.Where(entity => !entity.LimitedToStores || mappings
            .Any(mapping => mapping.EntityName == entityName && mapping.EntityId == entity.Id && mapping.StoreId == storeId)));
    }

    /// <summary>Gets a value indicating whether the entity is available in the store</summary>
    public virtual async Task<bool> AuthorizeAsync<TEntity>(TEntity entity, int storeId)
        where TEntity : BaseEntity, IStoreMappingSupported
    {
        if (entity is null)
            return false;

        if (storeId <= 0 || !entity.LimitedToStores)
            return true;

        var entityName = typeof(TEntity).Name;

        return await _storeMappingRepository.Table
            .AnyAsync(mapping => mapping.EntityName == entityName && mapping.EntityId == entity.Id && mapping.StoreId == storeId);
    }

    #endregion
}
