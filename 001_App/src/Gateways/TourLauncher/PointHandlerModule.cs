/*
 * Serves as the move-to-point module by publishing each requested TourPoint on a subject and
 * completing at once, without moving anything. Subscribers to AsObservable see every point, and
 * Dispose does nothing.
 */
using System;
using System.Threading;
using Core.TourModules;
using Core.TourBuilder;
using UniRx;
using UniRx.Async;

namespace App.Gateways.TourLauncher
{
	public class PointHandlerModule : IMoveToPointModule, IDisposable
	{
		private readonly Subject<TourPoint> points = new Subject<TourPoint>();
		
		public IObservable<TourPoint>    AsObservable()                                                               => points;
		public UniTask                   OnMoveToPoint(TourPoint point, CancellationToken cancellationToken = default) { points.OnNext(point); return UniTask.CompletedTask; }

		public void                      Dispose()                                                                    {}
	}
}
