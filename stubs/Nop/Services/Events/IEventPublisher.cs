// Stand-in for nopCommerce's Nop.Services.Events.IEventPublisher and IConsumer<T>: the publisher calls
// every registered consumer of the event's type.
namespace Nop.Services.Events;

/// <summary>
/// Represents an event publisher
/// </summary>
public partial interface IEventPublisher
{
    /// <summary>Publishes the event to every consumer of its type</summary>
    Task PublishAsync<TEvent>(TEvent @event);
}

/// <summary>
/// Consumer of an event
/// </summary>
public partial interface IConsumer<T>
{
    /// <summary>Handles the event</summary>
    Task HandleEventAsync(T eventMessage);
}
