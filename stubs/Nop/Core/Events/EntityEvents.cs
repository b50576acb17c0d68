// Stand-in for nopCommerce's Nop.Core.Events entity events: published by the repository on insert, update and delete.
namespace Nop.Core.Events;

/// <summary>
/// A container for entities that have been inserted
/// </summary>
public partial class EntityInsertedEvent<T> where T : BaseEntity
{
    /// <summary>Initializes the event</summary>
    /// <param name="entity">Entity</param>
    public EntityInsertedEvent(T entity)
    {
        Entity = entity;
    }

    /// <summary>Gets the entity</summary>
    public T Entity { get; }
}

/// <summary>
/// A container for entities that have been updated
/// </summary>
public partial class EntityUpdatedEvent<T> where T : BaseEntity
{
    /// <summary>Initializes the event</summary>
    /// <param name="entity">Entity</param>
    public EntityUpdatedEvent(T entity)
    {
        Entity = entity;
    }

    /// <summary>Gets the entity</summary>
    public T Entity { get; }
}

/// <summary>
/// A container for entities that have been deleted
/// </summary>
public partial class EntityDeletedEvent<T> where T : BaseEntity
{
    /// <summary>Initializes the event</summary>
    /// <param name="entity">Entity</param>
    public EntityDeletedEvent(T entity)
    {
        Entity = entity;
    }

    /// <summary>Gets the entity</summary>
    public T Entity { get; }
}
