/*
 * Drives movement through a tour. Three input streams (3D points, 2D points with a floor, and
 * directions) are each mapped by the TourPointController to a tour point and then merged. Each
 * resulting point runs a transaction: the interrupter modules are awaited in turn, then the
 * current point is set and every move module runs in parallel. A Transaction flag lets only one
 * move run at a time; a point arriving meanwhile waits in a one-slot buffer and runs when the move
 * ends. PointController, tourMesh, MaterialController and the modules must all be set before Run,
 * and Dispose cancels pending work and disposes the modules.
 */
using System;
using System.Linq;
using UniRx.Async;
using UniRx;
using Core.TourBuilder;
using Core.TourModules;
using Core.TourModules.DollhouseModule;
using Core.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Core {
    public class TourObject : ITourObject {
        /// <summary>
        /// Holds the point-stream subscription made in Run. It is disposed first in Dispose, so no
        /// new point can start.
        /// </summary>
        public CompositeDisposable compositeDisposable;

        /// <summary>
        /// Cancelled in Dispose. Ordinary transactions check it and stop silently, while the start
        /// transaction does not use it.
        /// </summary>
        public System.Threading.CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Keyed by the static type argument of AddModule, so it holds one module per type. A
        /// second add of the same type throws from Dictionary.Add.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Type, IDisposable> modules;

        private readonly System.Collections.Generic.List<IInterruptorModule> interruptModules;
        private readonly System.Collections.Generic.List<IMoveToPointModule> moveModules;
        private readonly System.Collections.Generic.List<Transform> attachables;

        private TourPointController pointCtrl;

        /// <summary>
        /// One-slot buffer, so only the last point picked during a running move survives. If A and
        /// then B are picked meanwhile, only B runs afterwards.
        /// </summary>
        private TourPoint? bufferedPoint;

        /// <summary>
        /// Reads through the point controller, so it is valid only between setting PointController
        /// and Dispose.
        /// </summary>
        public TourPoint CurrentTourPoint {
            get { return pointCtrl.CurrentPoint.Value; }
        }
        
        public ISubject<Vector2> RotateSpectator { get; } = new Subject<Vector2>();

        public ISubject<float> Zoom { get; } = new Subject<float>();

        /// <summary>
        /// The floor travels with the 2D point into FindNearestIndirectPoint.
        /// </summary>
        public ISubject<(Vector2 point2D, int floor)> RawPoint2D { get; } = new Subject<(Vector2 point2D, int floor)>();
        public ISubject<Vector3> MoveTowards { get; } = new Subject<Vector3>();
        public ISubject<Vector3> RawPoint { get; } = new Subject<Vector3>();

        public Transform AttachablesContainer { get; }
        private readonly Transaction transaction = new Transaction();
        private readonly Subject<Exception> ErrorSubject = new Subject<Exception>();
        
        private bool hasDollhouse;
        private DollhouseModule dollmodule;

        public TourObject(Transform emptyTransform) {
            AttachablesContainer = emptyTransform;
            interruptModules = new System.Collections.Generic.List<IInterruptorModule>();
            moveModules = new System.Collections.Generic.List<IMoveToPointModule>();
            attachables = new System.Collections.Generic.List<Transform>();
            modules = new System.Collections.Generic.Dictionary<Type, IDisposable>();
            cancellationTokenSource = new System.Threading.CancellationTokenSource();
            compositeDisposable = new CompositeDisposable();
        }

        /// <summary>
        /// A module that implements both interfaces is added to both lists. The order in which
        /// modules are added is the order in which interrupters are awaited during a transaction.
        /// </summary>
        public T AddModule<T>(T instance) where T : IDisposable {
            modules.Add(typeof(T), instance);
            if (instance is IInterruptorModule interrupter) {
                interruptModules.Add(interrupter);
            }

            if (instance is IMoveToPointModule move) {
                moveModules.Add(move);
            }

            return instance;
        }

        /// <summary>
        /// Looks up the exact type given. A module added under another static type is not found,
        /// and an absent one yields default, which is null for class modules.
        /// </summary>
        public T GetModule<T>() {
            var key = typeof(T);
            if (modules.ContainsKey(key) == false) return default;
            return (T) modules[typeof(T)];
        }

        private Subject<bool> InterruptionSubject;
        public IObservable<TourPoint> SkipTransactionObservable { get; private set; }
        public IObservable<bool> InterruptionObservable { get; private set; }
        public IObservable<Exception> ErrorObservable => ErrorSubject;

        /// <summary>
        /// Call once, after modules are added. The dollhouse check made here stays fixed for the
        /// life of the streams.
        /// </summary>
        public void Run() {
            dollmodule = GetModule<DollhouseModule>();
            hasDollhouse = dollmodule != null;

            InterruptionSubject = new Subject<bool>();
            IObservable<TourPoint> pointObservable;
            var tourPointResult2D = RawPoint2D.Select(tuple => pointCtrl.FindNearestIndirectPoint(tuple.point2D, tuple.floor));
            if (hasDollhouse) {
                // With a dollhouse, its interruption events are merged with the ones this object
                // raises around its interrupter modules.
                InterruptionObservable = InterruptionSubject.Merge(dollmodule.InterruptionObservable);
                
                // The dollhouse state is read for each event: the flag passed is true outside the
                // dollhouse and false inside it.
                var tourPointResult = RawPoint.Select(v3 => pointCtrl.FindNearestPoint(v3, !dollmodule.IsInDollhouse));
                // Direction moves are dropped while the dollhouse view is active.
                var tourPointAlongVector = MoveTowards.Where(_ => !dollmodule.IsInDollhouse).Select(v3 => pointCtrl.FindNearestAlongTheVector(v3));

                pointObservable = tourPointResult.Merge(tourPointResult2D).Merge(tourPointAlongVector);   
            }
            else {
                InterruptionObservable = InterruptionSubject;
                
                var tourPointResult = RawPoint.Select(v3 => pointCtrl.FindNearestPoint(v3, true));
                var tourPointAlongVector = MoveTowards.Select(v3 => pointCtrl.FindNearestAlongTheVector(v3));
                pointObservable = tourPointResult.Merge(tourPointResult2D).Merge(tourPointAlongVector);   
            }
            
            

            var skipSubject = new Subject<TourPoint>();
            SkipTransactionObservable = skipSubject;
            
            // Picking the current point again is reported on SkipTransactionObservable instead of
            // moving. The exception is inside the dollhouse, where the same point still runs a
            // transaction.
            pointObservable.Subscribe(async tourPoint => {
                
                if (pointCtrl.CurrentPoint.Value.Equals(tourPoint)) {
                    if (hasDollhouse == false || dollmodule.IsInDollhouse == false) {
                        Debug.Log("Skip transaction");
                        skipSubject.OnNext(tourPoint);
                        return;
                    }
                }
                await DoTransaction(tourPoint);
            }).AddTo(compositeDisposable);
            
            
            // Moves to the controller's starting point without awaiting, so Run returns before
            // that move ends. Points arriving in the meantime are buffered by DoTransaction.
            DoImmediateTransaction(pointCtrl.CurrentPoint.Value);
        }
        
        /// <summary>
        /// Start move. It uses no cancellation token, so Dispose does not stop it, and it raises no
        /// interruption events. If an interrupter fails, the error is published and the current
        /// point stays unchanged.
        /// </summary>
        private async UniTask DoImmediateTransaction(TourPoint tourPoint) {
            transaction.Begin();
            try {
                foreach (var interrupter in interruptModules) {
                    await interrupter.GetInterruption(tourPoint, cancellationToken: System.Threading.CancellationToken.None);
                }    
            }
            catch (Exception e) {
                Debug.LogException(e);
                var msg = "ABORT Transaction : " + e.Message;
                Debug.LogWarning(msg);
                ErrorSubject.OnNext(new Exception(msg));
                transaction.End();
                return;
            }
            
            // Set before the move modules run, so they and the controller's observers already see
            // the target point during the move.
            pointCtrl.CurrentPoint.Value = tourPoint;
            
            try {
                await UniTask.WhenAll(moveModules.Select(m => m.OnMoveToPoint(tourPoint, cancellationToken: System.Threading.CancellationToken.None)));
            }
            catch (Exception e) {
                // A failed start move returns here with the transaction ended and any buffered
                // point still left in the slot.
                Debug.Log(e);
                transaction.End();
                return;
            }
            Debug.Log($"Point {tourPoint.Id}");
            transaction.End();

            // A point picked while the start move ran was buffered; it runs now.
            if (bufferedPoint.HasValue) {
                var bpoint = bufferedPoint.Value;
                bufferedPoint = null;
                await DoTransaction(bpoint);
            }
        }

        /// <summary>
        /// Ordinary move. After Dispose, the first check throws and the outer catch swallows the
        /// exception, so nothing runs. While another move is in progress, the point only replaces
        /// the buffered one.
        /// </summary>
        private async UniTask DoTransaction(TourPoint tourPoint) {
            try {
                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                if (transaction.IsInProgress) {
                    bufferedPoint = tourPoint;
                    return;
                }
               
                transaction.Begin();
                
                
                // Interruption is signalled true before the interrupters run and false after them,
                // whether they succeed or fail.
                InterruptionSubject.OnNext(true);

                try {
                    foreach (var interrupter in interruptModules) {
                        
                        await interrupter.GetInterruption(tourPoint, cancellationToken: cancellationTokenSource.Token);
                    }
                }
                catch (Exception e) when (!(e is OperationCanceledException)) {
                    // Any failure of an interrupter aborts the move and ends its transaction.
                    InterruptionSubject.OnNext(false);
                    Debug.LogException(e);
                    var msg = "ABORT Transaction : " + e.Message;
                    Debug.LogWarning(msg);
                    ErrorSubject.OnNext(new Exception(msg));
                    transaction.End();
                    return;
                }
                InterruptionSubject.OnNext(false);
                
                try {
                    // The controller switches to the target before any move module starts, so
                    // modules read the new point as current.
                    pointCtrl.CurrentPoint.Value = tourPoint;
                    await UniTask.WhenAll(moveModules.Select(m => m.OnMoveToPoint(tourPoint, cancellationToken: cancellationTokenSource.Token)));
                } catch (Exception e) when (!(e is OperationCanceledException)) {
                    // A failed move ends its transaction, so later moves run instead of waiting.
                    Console.WriteLine(e);
                    transaction.End();
                    return;
                }
                
                // If the tour was disposed during the move, this throws before End and before the
                // buffered point is taken.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                transaction.End();
                

                // The buffered point runs as a new transaction. Each completed transaction drains
                // the slot again, so points picked during it chain on.
                if (bufferedPoint.HasValue) {
                    var bpoint = bufferedPoint.Value;
                    bufferedPoint = null;
                    await DoTransaction(bpoint);
                }
            }
            catch (OperationCanceledException) {
            }
        }

        /// <summary>
        /// Needs tourMesh to be set. The launcher reads it while adding the dollhouse, before Run.
        /// </summary>
        public Aabb GetMeshBoundaries() {
            return tourMesh.Aabb;
        }

        /// <summary>
        /// Parents the transform to the container with zero local position and rotation, and
        /// records it so Dispose can unparent it.
        /// </summary>
        public void AttachToSpectator(Transform t) {
            CoreExtensions.Attach(t, AttachablesContainer);
            attachables.Add(t);
        }
        
        public void DetachFromSpectator(Transform t) {
            t.parent = null;
            attachables.Remove(t);
        }

        /// <summary>
        /// Order matters here. The subscription is disposed first so no new point starts, then
        /// cancellation stops running transactions at their next check. Attachables are unparented
        /// before the modules are disposed. MaterialController and tourMesh must be set, and after
        /// this CurrentTourPoint can no longer be read.
        /// </summary>
        public void Dispose() {
            compositeDisposable.Dispose();
            cancellationTokenSource.Cancel();

            foreach (var a in attachables) {
                a.parent = null;
            }
            
            foreach (var m in modules) {
                m.Value.Dispose();
                Debug.Log($"Module {m.Key} disposed");
            }
            
            modules.Clear();
            MaterialController.Dispose();
            tourMesh.Dispose();
            pointCtrl = null;
        }

        public MaterialController MaterialController { get; set; }

        public TourMesh tourMesh { get; set; }

        /// <summary>
        /// Write-only; every read goes through pointCtrl.
        /// </summary>
        public TourPointController PointController {
            set { pointCtrl = value; }
        }
    }
}
