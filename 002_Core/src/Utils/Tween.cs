/*
 * Frame-driven eased tweens. Each public method supplies a function that maps eased progress in 0
 * to 1 to a value. Interpolate advances time by Time.deltaTime once per Update, applies the in-out
 * cubic curve and passes the result to the setter. A cancelled token throws
 * OperationCanceledException at the next step, leaving the value partway.
 */
using System;
using System.Threading;
using UniRx.Async;
using UnityEngine;

namespace Core.Utils {
    public static class Tween {
        public static UniTask DoInOutCubicFloat(Action<float> setter, float @from, float to, float duration, CancellationToken cancellationToken = default) {
            return Interpolate(setter, val => @from + (to - @from) * val,
                duration, cancellationToken);
        }

        public static UniTask DoInOutCubicVector3(Action<Vector3> setter, Vector3 @from, Vector3 to,
                                                 float duration, CancellationToken cancellationToken = default) {
            return Interpolate(setter, val => @from + (to - @from) * val,
                duration, cancellationToken);
        }
        
        public static UniTask DoInOutCubicQuaternion(Action<Quaternion> setter, Quaternion @from, Quaternion to,
                                                 float duration, CancellationToken cancellationToken = default) {
            return Interpolate(setter, val => Quaternion.Slerp(@from, to, val),
                duration, cancellationToken);
        }

        /// <summary>
        /// The start value is read from the transform at call time, so the tween begins from
        /// wherever the transform currently is.
        /// </summary>
        public static UniTask MoveTo(this Transform transform, Vector3 position, float duration, CancellationToken cancellationToken = default) {
            return DoInOutCubicVector3(x => transform.position = x, transform.position, position, duration, cancellationToken);
        }

        public static UniTask RotateTo(this Transform transform, Quaternion rotation, float duration, CancellationToken cancellationToken = default) {
            return DoInOutCubicQuaternion(x => transform.rotation = x, transform.rotation, rotation, duration, cancellationToken);
        }
        
        /// <summary>
        /// With a duration of zero or less, the loop never runs and the setter is never called.
        /// </summary>
        private static async UniTask Interpolate<T>(Action<T> setter, Func<float, T> eval, float duration, CancellationToken cancellationToken = default) {
            var time = 0f;

            while (time < duration) {
                cancellationToken.ThrowIfCancellationRequested();
                // Held at the duration, so the last step lands exactly on the target.
                time = Mathf.Min(time + Time.deltaTime, duration);

                var t = InOutCubicEase(time, duration);
                setter(eval(t));
                await UniTask.Yield(PlayerLoopTiming.Update);
            }
        }

        private static float InOutCubicEase(float time, float duration) {
            // Progress is measured in half-durations. For duration 1 and time 0.25, the first
            // branch gives 0.5 * 0.5³ = 0.0625. At time 0.5 the second branch gives 0.5 * ((1 -
            // 2)³ + 2) = 0.5, and at time 1 it gives 1.
            if ((time /= (duration * 0.5f)) < 1) return 0.5f * time * time * time;
            return 0.5f * ((time -= 2) * time * time + 2);
        }
    }
}
