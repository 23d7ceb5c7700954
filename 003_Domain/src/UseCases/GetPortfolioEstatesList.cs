/*
 * Returns the portfolio estates with a cache-first flow: cached JSON is deserialized when present,
 * otherwise the API result is checked, stored and deserialized.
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
    ///     Interactor 'GetPortfolioEstatesList'
    /// </summary>
    ///
    /// <remarks>
    ///     Возвращает список объектов
    /// </remarks>
    public class GetPortfolioEstatesList {
        private readonly Api.Api api;
        private readonly ICache<string, string> estatesCache;
        private readonly Contracts.IJsonDeserializer<Estate[]> estateDeserializer;
        
        public GetPortfolioEstatesList(Api.Api api, ICache<string, string> estatesCache, Contracts.IJsonDeserializer<Estate[]> estateDeserializer) {
            this.api = api;
            this.estatesCache = estatesCache;
            this.estateDeserializer = estateDeserializer;
        }

        /// <summary>
        /// A single fixed key with no token or parameters, so every call reads and writes one
        /// shared cache entry.
        /// </summary>
        private const string cacheKey = "GetPortfolioEstatesList()";

        public async UniTask<Estate[]> ExecuteAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
            var cached = await estatesCache.Get(cacheKey, cancellationToken);
            // Empty or missing cached JSON falls through to a server fetch.
            if (!string.IsNullOrEmpty(cached)) {
                return estateDeserializer.Deserialize(cached);
            }

            return await ExecuteForceRevalidateAsync(cancellationToken);
        }

        public async UniTask<Estate[]> ExecuteForceRevalidateAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
            string raw;
            
            try {
                raw = await api.PortfolioDotGetEstates();
            }
            catch (System.Exception e) {
                // Logged and rethrown unchanged, so the caller still receives the exception.
                Debug.LogError(e);
                throw;
            }
            
            // An empty response throws before anything is cached.
            if (string.IsNullOrEmpty(raw))
                throw new System.Exception("GetPortfolioEstatesList DATA NOT FOUND");

            // Server error payloads throw here, before Put, so they never reach the cache.
            VelvovexErrorDeserializer.ThrowIfVelvovexError(raw);

            estatesCache.Put(cacheKey, raw, true);

            // Deserializes the freshly fetched string directly rather than reading it back from
            // the cache.
            return estateDeserializer.Deserialize(raw);
        }
    }
}
