/*
 * Downloads every file of a tour into the binary cache, reporting progress and status through a
 * CachingReport shared with the caller, then fetches and stores the tour's metadata and records
 * whether caching succeeded. The file list comes from GetTourFiles, files already cached are only
 * linked to the tour, and each missing file is downloaded, stored and linked in turn. Cancellation
 * is checked before each step through the report's token source, and every outcome ends in an
 * ITourCacheRecord entry.
 */
using System;
using System.Linq;
using Domain.Contracts.Cache;
using Domain.Entities;
using Domain.UseCases.Api;
using UnityEngine;
using UnityEngine.Networking;
using UniRx;
using UniRx.Async;

namespace Domain.UseCases {
    /// <summary>
    /// Equality compares TourId and AuthToken by value.
    /// </summary>
    public struct CacheTourFilesParams {
        public int    TourId;
        public string AuthToken;

        public override bool Equals(object obj) {
            if (!(obj is CacheTourFilesParams)) {
                return false;
            }

            var other = (CacheTourFilesParams) obj;
            return TourId == other.TourId
                && AuthToken == other.AuthToken;
        }
    }

    /// <summary>
    /// Progress, Cancellation and Status must be set by the caller before Execute, which writes to
    /// them and reads the token.
    /// </summary>
    public class CachingReport {
        public string                  FaultedMessage { get; set; }
        public ReactiveProperty<int>   Progress;
        public System.Threading.CancellationTokenSource Cancellation;
        public ReactiveProperty<CachingReportStatus> Status;

        public void ThrowIfCancellationRequested() {
            Cancellation.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        ///     Обозначает состояние кеширования тура
        /// </summary>
        public enum CachingReportStatus {
            Success,
            Pending,
            Faulted,
            Progress,
            Canceled
        }
    }

    public class CacheTourFiles {
        private readonly GetTourFiles           getTourFiles;
        private readonly ICache<Uri, byte[]>    binaryCache;
        private readonly ICacheLinker           linker;
        private readonly ITourCacheRecord       rec;
        private readonly GetTourMeta            getTourMeta;
        private readonly AddTourMetaToCache     addTourMetaToCache;

        public CacheTourFiles(GetTourFiles tourFiles, ICache<Uri, byte[]> binaryCache, ICacheLinker linker, ITourCacheRecord rec, GetTourMeta tourMeta, AddTourMetaToCache addTourMetaToCache) {
            getTourFiles        = tourFiles;
            this.binaryCache    = binaryCache;
            this.linker         = linker;
            this.rec            = rec;
            getTourMeta         = tourMeta;
            this.addTourMetaToCache = addTourMetaToCache;
        }

        /// <summary>
        /// Does not rethrow: network failures, cancellation and other errors become a Faulted or
        /// Canceled status plus a false cache record.
        /// </summary>
        public async UniTask Execute(CacheTourFilesParams args, CachingReport report) {
            GetTourFilesParams getTourArgs = new GetTourFilesParams {
                TourId = args.TourId,
                AuthToken = args.AuthToken,
                Resolution = 9000
            };

            try {
                report.ThrowIfCancellationRequested();
                
                report.Status.Value = CachingReport.CachingReportStatus.Progress;

                var tourFiles = await getTourFiles.ExecuteAsync(getTourArgs, report.Cancellation.Token);
                report.ThrowIfCancellationRequested();

                // RelativeOrAbsolute lets a relative URL through without throwing here.
                Uri[] files = tourFiles
                    .Select(file => new Uri(file.Url, UriKind.RelativeOrAbsolute)).ToArray();

                int length = files.Length;

                Uri[] missingFiles = files.Where(uri => binaryCache.Has(uri) == false).ToArray();
                int count = missingFiles.Length;

                // Files another tour already cached are linked to this tour too, so deleting the
                // other tour keeps them.
                linker.LinkBunch(args.TourId, files.Except(missingFiles).Select(uri => uri.AbsoluteUri));
                    
                // Share already present, e.g. 40 files with 10 missing gives (40-10)/40*100 = 75;
                // a tour without files has them all.
                report.Progress.Value = length == 0 ? 100 : (int)(((float)(length - count) / length) * 100);
                
                Debug.Log($"len {length}");

                // Inside this loop length is at least one, since each missing file is also in
                // files, so the division below never divides by zero.
                foreach (var uri in missingFiles) {
                    report.ThrowIfCancellationRequested();
                    
                    using (var request = UnityWebRequest.Get(uri))
                    {
                        var uwr = await request.SendWebRequest();
                        // A file that failed to arrive fails the download instead of being cached.
                        uwr.ThrowIfError();
                        binaryCache.Put(uri, uwr.downloadHandler.data, true);
                    }

                    linker.Link(args.TourId, uri.AbsoluteUri);
                    
                    count--;
                    // Continuing the 40-file example: after the first of 10 downloads count is 9,
                    // giving 31/40*100 = 77.5, truncated to 77.
                    report.Progress.Value = (int)(((float)(length - count) / length) * 100);
                }

                report.Progress.Value = 100;
                // Success is published before the metadata step; if that step throws, the general
                // catch later sets Faulted.
                report.Status.Value = CachingReport.CachingReportStatus.Success;

                // мета тура
                string raw = await getTourMeta.RawFromServerAsync(args.TourId);
                // Throws MessageException if the raw metadata is empty or does not parse, so
                // unparseable metadata is never cached.
                addTourMetaToCache.Execute(args.TourId, raw);

                // Marks the tour as fully cached only after its files and metadata are stored.
                rec.AddOrUpdate(args.TourId, true);
            }
            catch (NetworkException) {
                report.FaultedMessage = Localization.Localized(R.NoInternetConnectionMessage);
                report.Status.Value = CachingReport.CachingReportStatus.Faulted;
                rec.AddOrUpdate(args.TourId, false);
            }
            catch (OperationCanceledException) {
                report.Status.Value = CachingReport.CachingReportStatus.Canceled;
                rec.AddOrUpdate(args.TourId, false);
            }
            catch (Exception e) {
                Debug.Log($"CacheTourFiles.Foo {e}");
                // Cancels the report's token source, so anyone holding that token sees the run as
                // cancelled; HTTP errors from ThrowIfError land here as well.
                report.Cancellation.Cancel();
                report.FaultedMessage = Localization.Localized(R.UnknownExceptionMessage_f, e);
                report.Status.Value = CachingReport.CachingReportStatus.Faulted;
                rec.AddOrUpdate(args.TourId, false);
            }
        }
    }
}
