/*
 * Loads textures, MP3 audio clips and strings by URI, serving each from an injected cache when the
 * cache holds the key and otherwise fetching it. Textures and strings fall back to the
 * Texture2DAccessor and StringAccessor helpers, while audio is downloaded here with
 * UnityWebRequest.
 */
using Core.DefaultBehaviours;
using Domain.Contracts.Cache;
using System;
using System.Threading;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

namespace App.Gateways.TourLauncher
{
    public class CacheSupportAssetAccessor : IAccessor<Texture2D>, IAccessor<AudioClip>, IAccessor<string>
    {
        [Inject] private ICache<Uri, Texture2D> texCache;
        [Inject] private ICache<Uri, byte[]> binCache;
        [Inject] ICache<string, string> strCache;
        async UniTask<Texture2D> IAccessor<Texture2D>.Get(Uri uri, CancellationToken cancellationToken)
        {
            // Has is checked first, so on a miss the cache is never awaited and the call goes
            // straight to the network accessor.
            if (texCache.Has(uri)) return await texCache.Get(uri, cancellationToken);
            return await Texture2DAccessor.Get(uri, cancellationToken);
        }

        async UniTask<AudioClip> IAccessor<AudioClip>.Get(Uri uri, CancellationToken cancellationToken)
        {
            // Audio is cached as raw bytes and decoded with Mp3Loader on every read, using the
            // absolute URI as the clip name.
            if (binCache.Has(uri)) return Core.Utils.Mp3Loader.Load(await binCache.Get(uri, cancellationToken), uri.AbsoluteUri);
            try
            {
                using (var request = UnityWebRequest.Get(uri))
                {
                    await request.SendWebRequest().ConfigureAwait(cancellation: cancellationToken);
                    request.ThrowIfError();
                    return Core.Utils.Mp3Loader.Load(request.downloadHandler.data, uri.AbsoluteUri);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message + " uri : " + uri.AbsoluteUri);
                return null;
            }
        }

        async UniTask<string> IAccessor<string>.Get(Uri uri, CancellationToken cancellationToken)
        {
            // Strings are keyed by the absolute URI text rather than by the Uri object.
            var key = uri.AbsoluteUri;
            if (strCache.Has(key)) return await strCache.Get(key, cancellationToken);
            return await StringAccessor.Get(uri, cancellationToken);
        }
    }
}
