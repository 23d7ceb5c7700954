/*
 * Reports whether a cached tour is out of date by comparing the Updated time in its cache record
 * with the Updated time in metadata freshly fetched from the server.
 */
using System;
using Domain.Contracts.Cache;
using Domain.Entities;
using Domain.UseCases.Api;
using UniRx.Async;
using UnityEngine;

namespace Domain.UseCases {
    public class CheckIfTourDeprecated {
        private readonly ITourCacheRecord rec;
        private readonly Api.Api api;

        public CheckIfTourDeprecated(ITourCacheRecord rec, Api.Api api) {
            this.rec = rec;
            this.api = api;
        }

        public async UniTask<bool> Execute(int tourId) {
            var cache = rec.Get(tourId).Value;

            var rawMeta = await api.ToursDotGetMetaAsync(tourId);
            if (string.IsNullOrEmpty(rawMeta)) {
                throw new System.Exception($"Нет меты для тура {tourId}");
            }

            // Floor labels pass through unchanged, since only the Updated time is used here.
            var meta = Core.Utils.TourMetaDataDeserializing.TourMetaDataDeserializer.Execute(
                rawMeta,Configuration.Value<string>(Cfg.Lang), floor => floor, new Uri(Configuration.Value<string>(Cfg.AppDomain), UriKind.Absolute)
            );

            // Both sides in UTC; true only when the server copy is strictly newer.
            return cache.Updated.ToUniversalTime() < meta.Updated.ToUniversalTime();
        }
    }
}
