/*
 * Immutable description of file changes for one tour: files to download and files to delete. Both
 * sequences are kept as the references passed in, and the two-argument constructor and GetEmpty
 * fill any missing side with an empty sequence.
 */
using System.Linq;
using System.Collections.Generic;
using Domain.Entities;

namespace Domain.Dto
{
    public class ContentPatch
    {

        public ContentPatch(int tourId, IEnumerable<TourFile> download, IEnumerable<TourFile> delete)
        {
            TourId = tourId;
            Download = download;
            Delete = delete;
        }

        public int TourId { get; }

        public IEnumerable<TourFile> Download { get; }

        public IEnumerable<TourFile> Delete { get; }

        public ContentPatch(int tourId, IEnumerable<TourFile> download)
        {
            TourId = tourId;
            Download = download;
            Delete = Enumerable.Empty<TourFile>();
        }

        public static ContentPatch GetEmpty(int tourId) => new ContentPatch(tourId, Enumerable.Empty<TourFile>(),
            Enumerable.Empty<TourFile>());


        /// <summary>
        /// Counts both sequences on every call, so lazy sources are enumerated again; with 3
        /// downloads and no deletes it gives ContentPatch(download : 3, delete : 0).
        /// </summary>
        public override string ToString() =>
            $"ContentPatch(download : {Download.Count()}, delete : {Delete.Count()})";
    }
}
