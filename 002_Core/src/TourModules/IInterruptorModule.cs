/*
 * Disposable module contract that returns a cancellable task for a given tour point.
 */
using System;
using System.Threading;
using UniRx.Async;
using Core.TourBuilder;

namespace Core.TourModules
{
    public interface IInterruptorModule : IDisposable
    {
        UniTask GetInterruption(TourPoint point, CancellationToken cancellationToken);
    }
}
