// Stand-in for nopCommerce's Nop.Data.IRepository<T>: the data access the plug-in and the host call,
// implemented by EntityRepository<T> over linq2db and SQLite.
using System.Linq.Expressions;
using Nop.Core;
using Nop.Core.Caching;

namespace Nop.Data;

/// <summary>
/// Represents an entity repository
/// </summary>
public partial interface IRepository<TEntity> where TEntity : BaseEntity
{
    /// <summary>Gets a table as a LINQ source that runs as SQL</summary>
    IQueryable<TEntity> Table { get; }

    /// <summary>Gets the entity with the identifier, or null</summary>
    Task<TEntity> GetByIdAsync(int? id, Func<IStaticCacheManager, CacheKey> getCacheKey = null, bool includeDeleted = true, bool useShortTermCache = false);

    /// <summary>Gets the entities with the identifiers</summary>
    Task<IList<TEntity>> GetByIdsAsync(IList<int> ids, Func<IStaticCacheManager, CacheKey> getCacheKey = null, bool includeDeleted = true);

    /// <summary>Gets all entities, shaped by the optional query function</summary>
    Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, Func<IStaticCacheManager, CacheKey> getCacheKey = null, bool includeDeleted = true);

    /// <summary>Inserts the entity (its Id is set)</summary>
    Task InsertAsync(TEntity entity, bool publishEvent = true);

    /// <summary>Inserts the entities</summary>
    Task InsertAsync(IList<TEntity> entities, bool publishEvent = true);

    /// <summary>Updates the entity</summary>
    Task UpdateAsync(TEntity entity, bool publishEvent = true);

    /// <summary>Updates the entities</summary>
    Task UpdateAsync(IList<TEntity> entities, bool publishEvent = true);

    /// <summary>Deletes the entity (soft delete where the entity has Deleted)</summary>
    Task DeleteAsync(TEntity entity, bool publishEvent = true);

    /// <summary>Deletes the entities</summary>
    Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true);

    /// <summary>Deletes the entities the predicate selects; returns their number</summary>
    Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate);

    /// <summary>Deletes every row of the table</summary>
    Task TruncateAsync(bool resetIdentity = false);
}
