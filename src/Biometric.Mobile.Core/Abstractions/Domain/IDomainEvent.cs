/*
 * Marker for domain events, plus a dispatcher that subscribes handlers by event type and publishes
 * events.
 */
namespace Biometric.Mobile.Core.Abstractions.Domain;

public interface IDomainEvent
{
}

public interface IDomainEventDispatcher
{
    IDisposable Subscribe<T>(Action<T> handler, bool onMainThread = true) where T : IDomainEvent;

    void Publish(IDomainEvent e);

    void PublishRange(IEnumerable<IDomainEvent> events);
}
