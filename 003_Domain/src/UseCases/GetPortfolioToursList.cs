/*
 * Returns the portfolio tours of one estate, reading cached JSON keyed by estate id first and
 * falling back to the API, whose response is checked for emptiness and server errors before being
 * cached and deserialized.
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
    ///     Interactor 'GetPortfolioToursList'
    /// </summary>
    ///
    /// <remarks>
    ///     Возвращает список туров
    /// </remarks>
    public class GetPortfolioToursList {
        private readonly Api.Api api;
        private readonly ICache<string, string> toursCache;
        private readonly Contracts.IJsonDeserializer<TourBadge[]> toursDeserializer;

        public GetPortfolioToursList(Api.Api api, ICache<string, string> toursCache, Contracts.IJsonDeserializer<TourBadge[]> toursDeserializer) {
            this.api = api;
            this.toursCache = toursCache;
            this.toursDeserializer = toursDeserializer;
        }

        /// <param name="estateId">Идентификатор объекта</param>
        private static string ParamsToKey(int estateId) { 
            // Example: estate 7 gives key GetPortfolioToursList(7); the user's token is not part
            // of it.
            return $"GetPortfolioToursList({estateId})";
        }
        
        public async UniTask<TourBadge[]> ExecuteAsync(int estateId, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
            var cached = await toursCache.Get(ParamsToKey(estateId), cancellationToken);
            // Empty or missing cached JSON counts as a miss.
            if (!string.IsNullOrEmpty(cached)) {
                return toursDeserializer.Deserialize(cached);
            }

            return await ExecuteForceRevalidateAsync(estateId, cancellationToken);
        }

        public async UniTask<TourBadge[]> ExecuteForceRevalidateAsync(int estateId, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
            // Unlike the estate lists, API failures here propagate without being logged first.
            var raw = await api.PortfolioDotGetTours(estateId);

            if (string.IsNullOrEmpty(raw))
                throw new System.Exception("GetPortfolioToursList DATA NOT FOUND");

            // Throws on a server error payload before Put, so errors are never cached.
            VelvovexErrorDeserializer.ThrowIfVelvovexError(raw);

            // Stored under the key ExecuteAsync reads for this estate.
            toursCache.Put(ParamsToKey(estateId), raw, true);

            return toursDeserializer.Deserialize(raw);
        }
    }
}
