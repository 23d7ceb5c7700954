using System.Collections.Generic;
using System.IO;
using Domain.Contracts.Cache;
using Domain.Entities;

namespace Domain.UseCases {
    /// <summary>
    ///     Удаление туров из кэша
    /// </summary>
    public class DeleteTourCache {
        private readonly ICacheLinker     linker;
        private readonly ICacheDatabase cacheDatabase;
        private readonly ITourCacheRecord rec;

        public DeleteTourCache(ICacheLinker linker, ICacheDatabase cacheDatabase, ITourCacheRecord rec) {
            this.linker = linker;
            this.cacheDatabase = cacheDatabase;
            this.rec = rec;
        }

        /// <summary>
        ///     Удалить тур из кэша
        /// </summary>
        public void Execute(int tourId) {
            // Records are read before unlinking, since afterwards the tour no longer leads to
            // them.
            IEnumerable<CacheRecord> records = linker.GetLinkedRecords(tourId);
            linker.UnlinkAll(tourId);
            
            foreach (var record in records) {
                // A file is deleted only when no link to it remains, so files shared with other
                // tours are kept.
                if (linker.LinkCount(record.Id) == 0) {
                    File.Delete(Path.Combine(AppPath.Cache, record.Destination));
                    cacheDatabase.Remove(record.Id);
                }
            }
            
            // The tour record goes last, so a failed delete above leaves the tour still recorded.
            rec.Remove(tourId);
        }
    }
}
