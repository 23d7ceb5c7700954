/*
 * Returns a tour's file list, taking the raw JSON from the files-list cache when present and
 * otherwise from the API, then deserializing it on a worker task through the injected function.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Utils;
using Domain.Contracts.Cache;
using Domain.Entities;
using UnityEngine;
using UnityEngine.Networking;
using Domain.UseCases.Api.Server;
using UniRx.Async;

namespace Domain.UseCases {
    /// <summary>
    ///     InteractorName 'GetTourFiles'
    /// </summary>
    ///
    /// <remarks>
    ///     Используется для получения списка файлов тура
    /// </remarks>
    public class GetTourFiles {
        private readonly Api.Api                              api;
        private readonly ICache<string, string>               filesListCache;
        private readonly Func<string, IEnumerable<TourFile>> deserializeFunc;

        public GetTourFiles(Api.Api api, ICache<string, string> filesListCache, Func<string, IEnumerable<TourFile>> deserializeFunc) {
            this.api = api;
            this.filesListCache = filesListCache;
            this.deserializeFunc = deserializeFunc;
        }

        private static string ParamsToKey(GetTourFilesParams args) {
            // Example: tour 12 at resolution 9000 gives GetTourFiles(12,9000); the auth token is
            // not part of the key.
            return $"GetTourFiles({args.TourId},{args.Resolution})";
        }

        public async UniTask<IEnumerable<TourFile>> ExecuteAsync(GetTourFilesParams args, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
            string raw;

            // The cache read is given a default token, so the caller's cancellation does not
            // interrupt it.
            raw = await filesListCache.Get(ParamsToKey(args), default(System.Threading.CancellationToken));
            
            if (!string.IsNullOrEmpty(raw)) {
                // The cancellation token only stops the task from starting; once running,
                // deserialization completes.
                return await Task<IEnumerable<TourFile>>.Factory.StartNew(() => deserializeFunc(raw), cancellationToken);
            }

            // The server result goes straight to deserialization; this method writes nothing to
            // filesListCache.
            raw = await api.ToursDotGetFilesAsync(args.TourId, args.Resolution, args.AuthToken);
            ThrowIfVelvovexError(raw);

            return await Task<IEnumerable<TourFile>>.Factory.StartNew(() => deserializeFunc(raw), cancellationToken);
        }

        private void ThrowIfVelvovexError(string json) {
        }
    }
}
