using Domain.Contracts.Cache;
using Domain.Entities;

namespace Domain.UseCases {
    /// <summary>
    ///     Парсит сырую метаинфу о туре и добавляет её в кэш, если всё в порядке
    /// </summary>
    public class AddTourMetaToCache {
        private readonly ITourMetaCache metaCache;

        public AddTourMetaToCache(ITourMetaCache metaCache) {
            this.metaCache = metaCache;
        }

        /// <summary>
        /// Empty input throws the same MetadataError as a parse failure does.
        /// </summary>
        public void Execute(int tourId, string raw) {
            if (string.IsNullOrEmpty(raw)) {
                throw new MessageException(R.MetadataError);
            }

            try {
                //пробуем парсить, если не получается -- бросаем свое исключение
                GetTourMeta.FromRaw(raw);
            }
            catch (System.Exception) {
                throw new MessageException(R.MetadataError);
            }

            // Raw text is stored only after it parses, so this cache never receives metadata that
            // FromRaw rejects.
            metaCache.Put(tourId, raw);
        }
    }
}
