/*
 * Serves textures, audio clips and text from a URI through one object that implements the three
 * accessor interfaces, each handing off to a separate loader. Only the texture getter is public on
 * the class; the clip and string getters are reachable only through their interface types.
 */
using System;
using System.Threading;

using UnityEngine;

using UniRx.Async;

using Core.Utils;
using Core.TourModules.AudioModule;

namespace Core.DefaultBehaviours
{
    public class DefaultAssetAccessor : IAccessor<Texture2D>, IAccessor<AudioClip>, IAccessor<string>
    {
        public UniTask<Texture2D> Get(Uri uri, CancellationToken cancellationToken = default)
        {
            return Texture2DAccessor.Get(uri, cancellationToken);
        }
        async UniTask<AudioClip> IAccessor<AudioClip>.Get(Uri uri, CancellationToken cancellationToken)
        {
            return Mp3Loader.Load(uri.AbsoluteUri);
        }
        UniTask<string> IAccessor<string>.Get(Uri uri, CancellationToken cancellationToken)
        {
            return StringAccessor.Get(uri, cancellationToken);
        }
    }
}
