// Stand-in for nopCommerce's Nop.Services.Events.EventPublisher: calls every IConsumer<TEvent>
// registered in the current scope.
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Services.Events;

/// <summary>
/// Represents the event publisher
/// </summary>
public partial class EventPublisher : IEventPublisher
{
    #region Fields

    protected readonly IServiceProvider _serviceProvider;

    #endregion

    #region Ctor

    public EventPublisher(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Publishes the event to every consumer of its type registered in the current scope, one after another
    /// </summary>
    /// <param name="event">Event object</param>
    public virtual async Task PublishAsync<TEvent>(TEvent @event)
    {
        foreach (var consumer in _serviceProvider.GetServices<IConsumer<TEvent>>())
            await consumer.HandleEventAsync(@event);
    }

    #endregion
}
