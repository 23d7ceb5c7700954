/*
 * Downloads an image as a Texture2D and sets its sampling options. The request is awaited on the
 * Update loop with the token, and errors throw through ThrowIfError. The texture is taken out of
 * the request before the request is disposed, and the settings are applied afterwards.
 */
using System;
using System.Threading;

using UnityEngine;
using UnityEngine.Networking;

using UniRx.Async;

using Core.Utils;

namespace Core.DefaultBehaviours
{
    public static class Texture2DAccessor
    {
        public static async UniTask<Texture2D> Get(Uri uri, CancellationToken cancellationToken = default)
        {
            Texture2D extractedTexture;
            using (var request = UnityWebRequestTexture.GetTexture(uri))
            {
                var response = await request
                    .SendWebRequest()
                    .ConfigureAwait(null, PlayerLoopTiming.Update, cancellationToken);
                response.ThrowIfError();
                extractedTexture = DownloadHandlerTexture.GetContent(response);
            }
            extractedTexture.anisoLevel = 1;
            extractedTexture.wrapMode = TextureWrapMode.Clamp;
            extractedTexture.filterMode = FilterMode.Bilinear;
            // Naming the texture after its full source URI lets it be traced back to where it came
            // from.
            extractedTexture.name = uri.AbsoluteUri;
            return extractedTexture;
        }
    }
}
