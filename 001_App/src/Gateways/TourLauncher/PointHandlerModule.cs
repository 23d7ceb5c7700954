using System;
using System.Threading;
using Core.TourModules;
using Core.TourBuilder;
using UniRx;
using UniRx.Async;

namespace App.Gateways.TourLauncher
{
	/// <summary>
	/// Publishes every move-to-point request as an event and completes at once, without waiting for
	/// subscribers.
	/// </summary>
	public class PointHandlerModule : IMoveToPointModule, IDisposable
	{
		private readonly Subject<TourPoint> s = new Subject<TourPoint>();
		
		public IObservable<TourPoint>    AsObservable()                                                               => s;
		public UniTask                   OnMoveToPoint(TourPoint point, CancellationToken cancellationToken = default) { s.OnNext(point); return UniTask.CompletedTask; }

		/// <summary>
		/// The subject is not completed here, so subscribers are never told the stream ended.
		/// </summary>
		public void                      Dispose()                                                                    {}
	}
}
