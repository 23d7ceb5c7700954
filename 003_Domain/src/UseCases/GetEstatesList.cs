/*
 * Returns the user's estates, serving cached JSON when present and otherwise fetching from the
 * API, validating the response, caching it and deserializing it. The cache key includes the API
 * token, so each user has a separate entry.
 */
using Core.Utils;
using Domain.UseCases.Api.Server;
using UnityEngine;
using UnityEngine.Networking;
using Domain.Entities;
using Domain.Contracts.Cache;
using UniRx.Async;

namespace Domain.UseCases {
    /// <summary>
    ///     Interactor 'GetEstatesList'
    /// </summary>
    ///
    /// <remarks>
    ///     Возвращает список объектов
    /// </remarks>
    public class GetEstatesList {
        private readonly Api.Api api;
        private readonly ICache<string, string> estatesCache;
        private readonly Contracts.IJsonDeserializer<Estate[]> estateDeserializer;

        public GetEstatesList(Api.Api api, ICache<string, string> estatesCache, Contracts.IJsonDeserializer<Estate[]> estateDeserializer) {
            this.api = api;
            this.estatesCache = estatesCache;
            this.estateDeserializer = estateDeserializer;
        }

        /// <param name="apiToken">Токен пользователя</param>
        private static string ParamsToKey(string apiToken) { 
            // Example: token abc gives key GetEstatesList(abc).
            return $"GetEstatesList({apiToken})";
        }

        /// <summary>
        /// The cancellation token is used for the cache read and passed on to the revalidate path.
        /// </summary>
        public async UniTask<Estate[]> ExecuteAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
            var cached = await estatesCache.Get(ParamsToKey(api.Token), cancellationToken);
            // An empty or missing cached string falls through to a server fetch.
            if (!string.IsNullOrEmpty(cached)) {
                return estateDeserializer.Deserialize(cached);
            }

            return await ExecuteForceRevalidateAsync(cancellationToken);
        }

        public async UniTask<Estate[]> ExecuteForceRevalidateAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
            string raw;
            
            try {
                raw = await api.EstatesDotGetListAsync(api.Token);    
            }
            catch (System.Exception e) {
                // Logged then rethrown unchanged, so callers still see the failure.
                Debug.LogError(e);
                throw;
            }
            
            if (string.IsNullOrEmpty(raw))
                throw new System.Exception("GetEstatesList DATA NOT FOUND");

            // Checked before caching, so a server error payload is never stored and replayed from
            // cache.
            VelvovexErrorDeserializer.ThrowIfVelvovexError(raw);

            // Stores the raw JSON under the same key ExecuteAsync reads.
            estatesCache.Put(ParamsToKey(api.Token), raw, true);

            return estateDeserializer.Deserialize(raw);
        }
    }
}
