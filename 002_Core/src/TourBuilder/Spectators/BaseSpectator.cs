/*
 * MonoBehaviour that moves and turns its own transform smoothly through Tween, running the
 * position and rotation tweens at the same time when both are requested. All tweens share one
 * cancellation source, created in Start and cancelled in OnDestroy, so destroying the spectator
 * stops any tweens in flight. The tween methods need Start to have run first.
 */
using Core.Utils;
using Core.Utils.TourMetaDataDeserializing;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering;
using UniRx.Async;
using Core.TourModules;

namespace Core.TourBuilder.Spectators
{
    public class BaseSpectator : MonoBehaviour
    {
        private CancellationTokenSource cancellationTokenSource;
        public Quaternion Rotation => transform.rotation;
        public Vector3 Position => transform.position;
        public UniTask TransformSmoothlyTo(Vector3 position, Quaternion rotation, float duration)
        {
            return UniTask.WhenAll(MoveSmoothlyTo(position, duration), RotateSmoothlyTo(rotation, duration));
        }
        public UniTask MoveSmoothlyTo(Vector3 position, float duration)
        {
            return Tween.MoveTo(transform,position,duration, cancellationTokenSource.Token);
        }
        public UniTask RotateSmoothlyTo(Quaternion rotation, float duration)
        {
            return Tween.RotateTo(transform, rotation, duration, cancellationTokenSource.Token);
        }
        public void Attach(Transform child)
        {
            // Calls an Attach extension on the child, passing this spectator's transform.
            child.Attach(transform);
        }
        private void Start()
        {
            cancellationTokenSource = new CancellationTokenSource();
        }
        private void OnDestroy()
        {
            cancellationTokenSource.Cancel();
        }
    }
}
