// Stand-in for nopCommerce's Nop.Data.EntityRepository<T>: IRepository<T> over linq2db and SQLite, publishing the entity events.
using System.Linq.Expressions;
using LinqToDB;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Events;
using Nop.Services.Events;

namespace Nop.Data;

/// <summary>
/// Represents the entity repository
/// </summary>
public partial class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
{
    #region Fields

    protected readonly NopDataConnection _dataConnection;
    protected readonly IServiceProvider _serviceProvider;

    /// <summary>The Deleted flag of the entity type (soft delete), or null</summary>
    protected static readonly System.Reflection.PropertyInfo _deletedProperty =
        typeof(TEntity).GetProperty("Deleted") is { PropertyType: var type, CanWrite: true } property && type == typeof(bool) ? property : null;

    #endregion

    #region Ctor

    /// <summary>
    /// Creates the repository
    /// </summary>
    /// <param name="dataConnection">Data connection of the scope</param>
    /// <param name="serviceProvider">Service provider (the event publisher is resolved from it when needed)</param>
    public EntityRepository(NopDataConnection dataConnection, IServiceProvider serviceProvider)
    {
        _dataConnection = dataConnection;
        _serviceProvider = serviceProvider;
    }

    #endregion

    #region Utilities

    /// <summary>Filters out soft-deleted entities where the entity has Deleted</summary>
    protected virtual IQueryable<TEntity> AddDeletedFilter(IQueryable<TEntity> query, bool includeDeleted)
    {
        if (includeDeleted || _deletedProperty == null)
            return query;

        var parameter = Expression.Parameter(typeof(TEntity), "entity");
        var notDeleted = Expression.Lambda<Func<TEntity, bool>>(Expression.Not(Expression.Property(parameter, _deletedProperty)), parameter);

        return query.Where(notDeleted);
    }

    /// <summary>Deletes the entity's row, or only sets Deleted where the entity has it (soft delete)</summary>
    protected virtual async Task RemoveAsync(TEntity entity)
    {
        if (_deletedProperty != null)
        {
            _deletedProperty.SetValue(entity, true);
            await _dataConnection.UpdateAsync(entity);
        }
        else
            await _dataConnection.DeleteAsync(entity);
    }

    /// <summary>Publishes an event when an event publisher is registered</summary>
    protected virtual async Task PublishAsync<TEvent>(TEvent @event)
    {
        var publisher = _serviceProvider.GetService<IEventPublisher>();
        if (publisher != null)
            await publisher.PublishAsync(@event);
    }

    #endregion

    #region Methods

    /// <summary>Gets a table as a LINQ source that runs as SQL</summary>
    public virtual IQueryable<TEntity> Table => _dataConnection.GetTable<TEntity>();

    /// <summary>
    /// Gets the entity with the identifier, or null. The stand-in always reads the database (a cache key is not used),
    /// so an entity updated elsewhere is never read stale.
    /// </summary>
    public virtual async Task<TEntity> GetByIdAsync(int? id, Func<IStaticCacheManager, CacheKey> getCacheKey = null, bool includeDeleted = true, bool useShortTermCache = false)
    {
        if (id is not > 0)
            return null;

        return await AddDeletedFilter(Table, includeDeleted).FirstOrDefaultAsync(entity => entity.Id == id.Value);
    }

    /// <summary>Gets the entities with the identifiers, in the order of the identifiers</summary>
    public virtual async Task<IList<TEntity>> GetByIdsAsync(IList<int> ids, Func<IStaticCacheManager, CacheKey> getCacheKey = null, bool includeDeleted = true)
    {
        if (ids == null || ids.Count == 0)
            return new List<TEntity>();

        var distinctIds = ids.Distinct().ToList();
        var byId = (await AddDeletedFilter(Table, includeDeleted).Where(entity => distinctIds.Contains(entity.Id)).ToListAsync())
            .ToDictionary(entity => entity.Id);

        return ids.Where(byId.ContainsKey).Select(id => byId[id]).ToList();
    }

    /// <summary>Gets all entities, shaped by the optional query function</summary>
    public virtual async Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, Func<IStaticCacheManager, CacheKey> getCacheKey = null, bool includeDeleted = true)
    {
        var query = AddDeletedFilter(Table, includeDeleted);
        if (func != null)
            query = func(query);

        return await query.ToListAsync();
    }

    /// <summary>Inserts the entity; its Id is set</summary>
    public virtual async Task InsertAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        entity.Id = await _dataConnection.InsertWithInt32IdentityAsync(entity);

        if (publishEvent)
            await PublishAsync(new EntityInsertedEvent<TEntity>(entity));
    }

    /// <summary>Inserts the entities in one transaction</summary>
    public virtual async Task InsertAsync(IList<TEntity> entities, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entities);

        await using (var transaction = await _dataConnection.BeginTransactionAsync())
        {
            foreach (var entity in entities)
                entity.Id = await _dataConnection.InsertWithInt32IdentityAsync(entity);

            await transaction.CommitAsync();
        }

        if (publishEvent)
            foreach (var entity in entities)
                await PublishAsync(new EntityInsertedEvent<TEntity>(entity));
    }

    /// <summary>Updates the entity</summary>
    public virtual async Task UpdateAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await _dataConnection.UpdateAsync(entity);

        if (publishEvent)
            await PublishAsync(new EntityUpdatedEvent<TEntity>(entity));
    }

    /// <summary>Updates the entities in one transaction</summary>
    public virtual async Task UpdateAsync(IList<TEntity> entities, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entities);

        await using (var transaction = await _dataConnection.BeginTransactionAsync())
        {
            foreach (var entity in entities)
                await _dataConnection.UpdateAsync(entity);

            await transaction.CommitAsync();
        }

        if (publishEvent)
            foreach (var entity in entities)
                await PublishAsync(new EntityUpdatedEvent<TEntity>(entity));
    }

    /// <summary>Deletes the entity; an entity with Deleted is only marked deleted</summary>
    public virtual async Task DeleteAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        await RemoveAsync(entity);

        if (publishEvent)
            await PublishAsync(new EntityDeletedEvent<TEntity>(entity));
    }

    /// <summary>Deletes the entities in one transaction (soft delete where the entity has Deleted)</summary>
    public virtual async Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entities);

        await using (var transaction = await _dataConnection.BeginTransactionAsync())
        {
            foreach (var entity in entities)
                await RemoveAsync(entity);

            await transaction.CommitAsync();
        }

        if (publishEvent)
            foreach (var entity in entities)
                await PublishAsync(new EntityDeletedEvent<TEntity>(entity));
    }

    /// <summary>Deletes the rows the predicate selects (no events, no soft delete); returns their number</summary>
    public virtual async Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate)
    {
        ArgumentNullException.ThrowIfNull(predicate);

        return await LinqExtensions.DeleteAsync(Table.Where(predicate));
    }

    /// <summary>Deletes every row of the table</summary>
    public virtual async Task TruncateAsync(bool resetIdentity = false)
    {
        await _dataConnection.GetTable<TEntity>().TruncateAsync(resetIdentity);
    }

    #endregion
}
