/*
 * Exposes an observable stream of boolean interruption notifications to subscribers.
 */
using System;

namespace Domain.Contracts
{
    public interface IInterruptionNotificator
    {
        IObservable<bool> InterruptionObservable { get; }
    }
}
