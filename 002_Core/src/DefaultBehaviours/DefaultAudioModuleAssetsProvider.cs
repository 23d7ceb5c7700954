/*
 * Adapts any AudioClip accessor to the audio module's asset-provider contract. Clips are fetched
 * by URI through the injected accessor, and a clip passed to FreeClip is destroyed through Unity,
 * so callers must not use it afterwards.
 */
using System;
using System.Threading;

using UnityEngine;

using UniRx.Async;

using Core.TourModules.AudioModule;

namespace Core.DefaultBehaviours
{
    public class DefaultAudioModuleAssetsProvider : IAudioModuleAssetsProvider
    {
        private readonly IAccessor<AudioClip> clipAsset;
        public DefaultAudioModuleAssetsProvider(IAccessor<AudioClip> clipAsset)
        {
            this.clipAsset = clipAsset;
        }
        public UniTask<AudioClip> GetClip(Uri uri, CancellationToken cancellationToken)
        {
            return clipAsset.Get(uri, cancellationToken);
        }
        public void FreeClip(AudioClip clip)
        {
            UnityEngine.Object.Destroy(clip);
        }
    }
}
