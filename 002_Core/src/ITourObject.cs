/*
 * Public surface of a running tour: error, interruption and skip streams, module registration and
 * lookup, and input subjects for rotating, zooming, moving and picking points. It also exposes the
 * current point, the mesh bounds, the material controller and attachment to the spectator.
 */
using System;

using UnityEngine;

using Core.TourModules;

using Core.TourBuilder;
using UniRx;

namespace Core
{
    public interface ITourObject : IDisposable
    {
        IObservable<Exception> ErrorObservable { get; }
        IObservable<bool> InterruptionObservable { get; }
        IObservable<TourPoint> SkipTransactionObservable { get; }
        void Run();
        T AddModule<T>(T instance) where T : IDisposable;
        T GetModule<T>();
        ISubject<Vector2> RotateSpectator { get; }
        ISubject<float> Zoom { get; }
        ISubject<Vector3> MoveTowards { get; }
        ISubject<(Vector2 point2D, int floor)> RawPoint2D { get; }
        ISubject<Vector3> RawPoint { get; }

        TourPoint CurrentTourPoint { get; }
        Aabb GetMeshBoundaries();
        MaterialController MaterialController { get; }
        Transform AttachablesContainer { get; }
        void AttachToSpectator(Transform t);
        void DetachFromSpectator(Transform t);
    }
    public static class TourObjectConstants
    {
        /// <summary>
        /// Length of a point-to-point transition; the binocular and dollhouse timing constants are
        /// derived from it.
        /// </summary>
        public const float TransactionDuration = 1.5f;
    }
}
