/*
 * Gets a tour's metadata either from the server or from ITourMetaCache as raw JSON, then parses it
 * through the shared static FromRaw. Both sources throw MessageException when the text is empty,
 * and FromRaw rejects server error payloads before parsing.
 */
using System;
using Core.Utils;
using Domain.Contracts.Cache;
using Domain.Entities;
using Domain.UseCases.Api.Server;
using UniRx.Async;
using TourMetaDataDeserializing = Core.Utils.TourMetaDataDeserializing;

namespace Domain.UseCases {
    /// <summary>
    ///     Use Case 'GetTourMeta' is responsible for downloading (from server) meta guide of tour by its id
    /// </summary>
    public class GetTourMeta {
        private readonly Api.Api api;
        private readonly ITourMetaCache metaCache;

        public GetTourMeta(Api.Api api, ITourMetaCache metaCache) {
            this.api = api;
            this.metaCache = metaCache;
        }

        /// <summary>
        /// Returns the raw text unparsed, after only the emptiness and error-payload checks.
        /// </summary>
        public async UniTask<string> RawFromServerAsync(int tourId) {
            var raw = await api.ToursDotGetMetaAsync(tourId);

            if (string.IsNullOrEmpty(raw)) {
                throw new MessageException(R.MetadataError, Localization.Localized(R.TourDontExists));
            }

            VelvovexErrorDeserializer.ThrowIfVelvovexError(raw);

            return raw;
        }

        public async UniTask<TourMetaDataDeserializing.TourMetaData> FromServerAsync(int tourId) {
            return FromRaw(await RawFromServerAsync(tourId)); 
        }

        /// <summary>
        /// Static so validation can run without an instance; floor numbers become localized labels
        /// via R.Floor_f, and the configured app domain must be an absolute URI or the Uri
        /// constructor throws.
        /// </summary>
        public static TourMetaDataDeserializing.TourMetaData FromRaw(string raw) {
            VelvovexErrorDeserializer.ThrowIfVelvovexError(raw);
            return TourMetaDataDeserializing.TourMetaDataDeserializer.Execute(
                raw,
                Configuration.Value<string>(Cfg.Lang),
                floor => Localization.Localized(R.Floor_f, floor), 
                new Uri(Configuration.Value<string>(Cfg.AppDomain), UriKind.Absolute)
            );
        }

        public async UniTask<TourMetaDataDeserializing.TourMetaData> FromCache(int tourId) {
            // Reads with a default token, so this read cannot be cancelled by a caller.
            var cache = await metaCache.Get(tourId, default(System.Threading.CancellationToken));
            if (string.IsNullOrEmpty(cache)) {
                throw new MessageException(R.MetadataError, Localization.Localized(R.TourDontExists));
            }

            return FromRaw(cache);
        }
    }
}
