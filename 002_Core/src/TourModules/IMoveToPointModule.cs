/*
 * Module hook that takes a target point and returns an awaitable, cancellable task.
 */
using System.Threading;
using UniRx.Async;
using Core.TourBuilder;

namespace Core.TourModules
{
    public interface IMoveToPointModule
    {
        UniTask OnMoveToPoint(TourPoint point, CancellationToken cancellationToken = default);
    }
}
