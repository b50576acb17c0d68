// Stand-in for nopCommerce's Nop.Services.Stores.IStoreMappingService: store limits of entities.
using Nop.Core;
using Nop.Core.Domain.Stores;

namespace Nop.Services.Stores;

/// <summary>
/// Store mapping service
/// </summary>
public partial interface IStoreMappingService
{
    /// <summary>Limits a query to the entities available in the store (0: no limit)</summary>
    Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId)
        where TEntity : BaseEntity, IStoreMappingSupported;

    /// <summary>Gets a value indicating whether the entity is available in the store</summary>
    Task<bool> AuthorizeAsync<TEntity>(TEntity entity, int storeId)
        where TEntity : BaseEntity, IStoreMappingSupported;
}
