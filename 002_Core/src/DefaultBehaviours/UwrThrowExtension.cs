/*
 * Turns a finished UnityWebRequest into an exception when it ended with a network or HTTP error.
 * The message carries the error text and the request's absolute URI.
 */
using System;

using UnityEngine.Networking;

namespace Core.DefaultBehaviours
{
    public static class UwrThrowExtension
    {
        public static void ThrowIfError(this UnityWebRequest uwr)
        {
            if (!uwr.isNetworkError && !uwr.isHttpError)
                return;
            throw new Exception($"UWR Error : {uwr.error} ({uwr.uri.AbsoluteUri})");
        }
    }
}
