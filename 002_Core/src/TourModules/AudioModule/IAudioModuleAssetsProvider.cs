/*
 * Contract for loading an audio clip by URI, with optional cancellation, and releasing it
 * afterwards.
 */
using System;
using System.Threading;
using UnityEngine;
using UniRx.Async;
namespace Core.TourModules.AudioModule
{
    public interface IAudioModuleAssetsProvider
    {
        UniTask<AudioClip> GetClip(Uri uri, CancellationToken cancellationToken = default);
        void FreeClip(AudioClip clip);
    }
}
