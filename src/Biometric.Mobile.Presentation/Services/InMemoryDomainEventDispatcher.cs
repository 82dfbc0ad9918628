/*
 * Keeps an in-process registry of domain event handlers keyed by exact event type. Subscribe adds
 * a handler under a shared lock and returns a token whose disposal removes it. Publish copies the
 * matching list under the same lock, then calls each handler outside it, either queued on the main
 * thread or inline on the publishing thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Biometric.Mobile.Core.Abstractions.Domain;
using Microsoft.Maui.ApplicationModel; // MainThread

namespace Biometric.Mobile.Presentation.Services;

internal class InMemoryDomainEventDispatcher : IDomainEventDispatcher
{
    /// <summary>
    /// Guards every read and write of _subs, including the removal done by Subscription.Dispose.
    /// </summary>
    private readonly object _gate = new();

    private readonly Dictionary<Type, List<Subscription>> _subs = new();

    public IDisposable Subscribe<T>(Action<T> handler, bool onMainThread = true)
        where T : IDomainEvent
    {
        var token = new Subscription(
            typeof(T),
            e => handler((T)e),
            onMainThread,
            this
        );

        lock (_gate)
        {
            if (!_subs.TryGetValue(typeof(T), out var list))
                _subs[typeof(T)] = list = new List<Subscription>();
            list.Add(token);
        }

        return token;
    }

    public void Publish(IDomainEvent e)
    {
        List<Subscription>? snapshot;
        lock (_gate)
        {
            // Lookup uses the exact runtime type, so a handler subscribed for a base type or
            // interface is not called for derived events.
            _subs.TryGetValue(e.GetType(), out snapshot);
            snapshot = snapshot?.ToList(); // копия — без блокировок во время вызова
        }

        if (snapshot is null) return;

        // A token disposed after the snapshot was taken is still invoked for this event.
        foreach (var s in snapshot)
        {
            // Main-thread handlers are queued and may run after Publish returns; the others run
            // inline, so an exception from one reaches the caller and skips the remaining
            // handlers.
            if (s.OnMain)
                MainThread.BeginInvokeOnMainThread(() => s.Invoke(e));
            else
                s.Invoke(e);
        }
    }

    public void PublishRange(IEnumerable<IDomainEvent> events)
    {
        foreach (var e in events) Publish(e);
    }

    private sealed class Subscription : IDisposable
    {
        public readonly Action<IDomainEvent> Invoke;
        public readonly bool OnMain;
        public readonly Type Type;
        private readonly InMemoryDomainEventDispatcher _owner;

        public Subscription(Type type, Action<IDomainEvent> invoke, bool onMain,
            InMemoryDomainEventDispatcher owner)
        {
            Type = type;
            Invoke = invoke;
            OnMain = onMain;
            _owner = owner;
        }

        public void Dispose()
        {
            lock (_owner._gate)
            {
                // Disposing a second time finds nothing to remove and does nothing; an emptied
                // list stays in the dictionary.
                if (_owner._subs.TryGetValue(Type, out var list))
                    list.Remove(this);
            }
        }
    }
}
