using System;
using Core.DefaultBehaviours;
using Domain.Contracts.Cache;
using UnityEngine;
using UniRx.Async;

namespace Domain.UseCases {
    /// <summary>
    ///     Используется для получения и кэширования картинки превью объекта
    /// </summary>
    public class GetPreviewImageUseCase {
        private readonly ICache<Uri, Texture2D> previewCache;

        public GetPreviewImageUseCase(ICache<Uri, Texture2D> previewCache) {
            this.previewCache = previewCache;
        }

        /// <summary>
        ///     Получает картинку, если ее нет в кэше -- скачивает
        /// </summary>
        /// <param name="uri">Абсолютный uri</param>
        /// <param name="cancellationToken"></param>
        public async UniTask<Texture2D> ExecuteAsync(Uri uri, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
            var preview = await previewCache.Get(uri, cancellationToken);
            // A cached texture is returned as is, without a new download.
            if (preview != null) {
                return preview;
            }

            preview = await Texture2DAccessor.Get(uri, cancellationToken);
            // A null result is not cached, so the next call tries the download again.
            if (preview != null) {
                previewCache.Put(uri, preview, false);
            }

            return preview;
        }
    }
}
