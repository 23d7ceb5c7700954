/*
 * Downloads a URI with UnityWebRequest and returns the body decoded as UTF-8. The await resumes on
 * the Update loop and observes the token, network and HTTP errors become exceptions through
 * ThrowIfError, and the request is disposed on every path.
 */
using System;
using System.Threading;

using UnityEngine.Networking;

using UniRx.Async;
using Core.Utils;
using System.Text;

namespace Core.DefaultBehaviours
{
    public static class StringAccessor
    {
        public static async UniTask<string> Get(Uri uri, CancellationToken cancellationToken)
        {
            using (var request = UnityWebRequest.Get(uri))
            {
                var response = await request
                    .SendWebRequest()
                    .ConfigureAwait(null, PlayerLoopTiming.Update, cancellationToken);
                response.ThrowIfError();
                return Encoding.UTF8.GetString(response.downloadHandler.data);
            }
        }
    }
}
