/*
 * Turns a finished UnityWebRequest's error flags into exceptions, checking HTTP errors
 * (HttpException) before network errors (NetworkException).
 */
using Domain.Entities;
using UnityEngine.Networking;

namespace Domain {
    public static class UnityWebRequestExtensions {
        public static void ThrowIfError(this UnityWebRequest uwr) {
            if (uwr.isHttpError) {
                throw new HttpException(uwr);
            }

            if (uwr.isNetworkError) {
                throw new NetworkException(uwr);
            }
        }
    }
}
