using System;
using System.Threading;
using Core.TourBuilder;
using Core.TourModules.BinocularModule;
using Core.TourModules.RegularModule;
using UniRx;
using UniRx.Async;
using UnityEngine;

#nullable enable

namespace Core.TourModules.DollhouseModule
{
    public class DollhouseModule : BaseDisposableModule, IInterruptorModule, IMoveToPointModule
    {
        /// <summary>
        /// Begin marks a running transition and End a finished one; ToRegularEnd is the
        /// first-person view at rest.
        /// </summary>
        public enum DollhouseModuleTransactionState
        {
            ToDollhouseBegin,
            ToDollhouseEnd,
            ToRegularBegin,
            ToRegularEnd
        }

        /// <summary>
        /// Pause between the end of the asset load and the start of the transition, in
        /// milliseconds.
        /// </summary>
        private const int DelayBeforeTweenInMs = 200;
        
        private readonly SimpleDollhouseSpectator spectator;
        private IDollhouseMaterialStrategy strategy = null!;
        private readonly Subject<bool> InterruptionSubject;
        private Texture2D[]? textures;
        private readonly RegularModule.RegularModule regularModule;
        private readonly ITourObject baseComponent;
        private readonly IDollhouseModuleAssetsProvider assets;
        
        private readonly ReactiveProperty<DollhouseModuleTransactionState> transactionState =
            new ReactiveProperty<DollhouseModuleTransactionState>(DollhouseModuleTransactionState.ToRegularEnd);
        
        public bool IsInDollhouse => transactionState.Value == DollhouseModuleTransactionState.ToDollhouseEnd;
        
        public IReadOnlyReactiveProperty<DollhouseModuleTransactionState> TransactionState => transactionState;
        public ISubject<Vector2> Pan { get; } = new Subject<Vector2>();

        public DollhouseModule(
            ITourObject baseComponent,
            float fieldOfView,
            Aabb boundaries,
            IDollhouseModuleAssetsProvider assets,
            ITourEnvironment env)
        {
            this.baseComponent = baseComponent;
            this.assets = assets;
            this.regularModule = baseComponent.GetModule<RegularModule.RegularModule>();
            InterruptionSubject = new Subject<bool>();
            InterruptionObservable = InterruptionSubject;
            Debug.Log($"DollhouseModule :: InterruptionObservable {Time.realtimeSinceStartup}");
            spectator = env.CreateGameObject("DollhouseSpectator").AddComponent<SimpleDollhouseSpectator>();
            // The orbit is planned around the sphere that encloses the boundaries box.
            spectator.SphereCenter = boundaries.GetCenterOfCircumscribedSphere();
            spectator.SphereRadius = boundaries.GetRadiusOfCircumscribedSphere();
            spectator.FieldOfView = fieldOfView;
            spectator.TransactionDuration = DollhouseModuleConstants.TransactionDuration;
            baseComponent.RotateSpectator
                .Where(vector2 => IsInDollhouse)
                .Subscribe(spectator.RotateAroundOrigin)
                .AddTo(compositeDisposable);
            Pan.Where(vector2 => IsInDollhouse)
                .Subscribe(spectator.Pan)
                .AddTo(compositeDisposable);
            // Zoom has no filter, so it reaches the dollhouse spectator in every state.
            baseComponent.Zoom
                .Subscribe(spectator.Zoom)
                .AddTo(compositeDisposable);
        }

        public async UniTask ToDollhouse()
        {
            // The token is read once, so the checks below all follow the same source even where
            // Token is passed again.
            var cancellationToken = Token;
            cancellationToken.ThrowIfCancellationRequested();
            // In any other state the call returns at once, so a repeated request during a
            // transition or inside the dollhouse does nothing.
            if (transactionState.Value == DollhouseModuleTransactionState.ToRegularEnd)
            {
                transactionState.Value = DollhouseModuleTransactionState.ToDollhouseBegin;
                // Raised true for the load and lowered on both success and failure, so listeners
                // never stay interrupted.
                InterruptionSubject.OnNext(true);
                // A new strategy is made on each entry and kept for the fade-back in OnMoveToPoint
                // and for Dispose.
                strategy = new DollhouseMaterialStrategyForBatchedMeshes(baseComponent.MaterialController, assets);
                try
                {
                    await strategy.PullAssets(Token);
                    InterruptionSubject.OnNext(false);
                    await UniTask.Delay(TimeSpan.FromMilliseconds(DelayBeforeTweenInMs), cancellationToken: Token);
                }
                catch (Exception)
                {
                    // A failed or cancelled load leaves the first-person view at rest, so moves
                    // and the model view work again.
                    InterruptionSubject.OnNext(false);
                    transactionState.Value = DollhouseModuleTransactionState.ToRegularEnd;
                    throw;
                }
                try
                {
                    await TransitToDollhouse(Token);
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException e)
                {
                    Debug.Log(e.Message);
                    return;
                }
                // The binocular module may be absent; the null-conditional call then skips it.
                baseComponent.GetModule<TrueBinocularModule>()?.FreeCurrentTexturesBuffer();
                regularModule.FreeCurrentTexturesBuffer();
            }
        }

        private async UniTask TransitToDollhouse(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Fakes are turned off before the spectator moves.
            baseComponent.MaterialController.DisableFakes();
            
            // The dollhouse camera starts from the first-person camera's pose, so the move begins
            // where the viewer was.
            spectator.Set(regularModule.Spectator.Position, regularModule.Spectator.Rotation);
            spectator.Attach(baseComponent.AttachablesContainer);
            
            await UniTask.WhenAll(
                strategy.Tween01(cancellationToken),
                spectator.MoveSmoothlyToDollhouse());
        
            cancellationToken.ThrowIfCancellationRequested();
            // Set only after both the fade and the move finish, which opens rotate and pan input.
            transactionState.Value = DollhouseModuleTransactionState.ToDollhouseEnd;
        }

        /// <summary>
        /// Changes no state itself: it only publishes the current point's position on RawPoint. The
        /// state changes when OnMoveToPoint runs in the dollhouse view.
        /// </summary>
        public async UniTask ToRegular()
        {
            baseComponent.RawPoint.OnNext(baseComponent.CurrentTourPoint.Position);
        }

        public async UniTask OnMoveToPoint(TourPoint point, CancellationToken cancellationToken)
        {
            // Outside the finished dollhouse state, a move needs no work here.
            if (!IsInDollhouse)
            {
                Debug.Log("doll закончил");
                return;
            }
            
            transactionState.Value = DollhouseModuleTransactionState.ToRegularBegin;
            try
            {
                // The camera move and the material fade-back run at the same time, on the module's
                // own token rather than the caller's.
                await UniTask.WhenAll(TransitToRegular(point, Token), strategy.Tween10(Token));
            }
            catch (OperationCanceledException)
            {
                Debug.Log("doll закончил");
                // A cancelled return leaves the state at ToRegularBegin and keeps the texture
                // buffer.
                return;
            }
            transactionState.Value = DollhouseModuleTransactionState.ToRegularEnd;
            FreeCurrentTextureBuffer();
            Debug.Log("doll закончил");
        }

        /// <summary>
        /// The null check and the reset to null make repeat calls do nothing.
        /// </summary>
        public void FreeCurrentTextureBuffer()
        {
            if (textures == null) return;
            foreach (var t in textures)
            {
                assets.FreeTexture(t);
            }

            Debug.Log("DollhouseModule textures were released");
            textures = null;
        }

        private async UniTask TransitToRegular(TourPoint point, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            // The return target is the point's position, read when the move starts.
            spectator.RegularPosition = point.Position;
            await spectator.MoveSmoothlyToRegular();
            
            cancellationToken.ThrowIfCancellationRequested();
            
            // The first-person spectator keeps its own position and takes the dollhouse rotation,
            // which MoveSmoothlyToRegular has already flattened to zero pitch.
            regularModule.Spectator.Set(regularModule.Spectator.Position, spectator.Rotation);
            regularModule.Spectator.Attach(baseComponent.AttachablesContainer);
        }
        
        public override void Dispose()
        {
            // Cancelling first stops running transitions before the subscriptions and buffers go
            // away.
            cancellationTokenSource.Cancel();
            base.Dispose();
            FreeCurrentTextureBuffer();
            strategy?.FreeAssets();
        }

        public IObservable<bool> InterruptionObservable { get; }

        private bool IsInTransition =>
            transactionState.Value == DollhouseModuleTransactionState.ToRegularBegin ||
            transactionState.Value == DollhouseModuleTransactionState.ToDollhouseBegin;

        /// <summary>
        /// A move that starts during either transition gets an InterruptionAbortException; at rest
        /// it goes on.
        /// </summary>
        public async UniTask GetInterruption(TourPoint point, CancellationToken cancellationToken)
        {
            if (IsInTransition)
            {
                throw new InterruptionAbortException("DollhouseModule IsInTransaction");
            }
        }
    }
}
