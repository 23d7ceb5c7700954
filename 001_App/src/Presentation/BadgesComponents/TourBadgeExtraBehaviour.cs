/*
 * Drives download, pause, update, delete and launch for a single tour badge, exposed as reactive
 * commands and an ExtraStat status for the progress button and the shared context menu.
 * BindTourBadge ties the badge to a tour and picks its starting state: an already queued caching
 * report, an offline cached tour that is then checked for deprecation, or a download offer.
 * DownloadThis enqueues or reuses a caching job and attaches its report. The report's status
 * updates then move ExtraStat to Offline or back to AvailableForDownload. Unbind disposes the
 * badge's subscriptions and resets it, so it can be bound to another tour.
 */
using System;
using Domain.Entities;
using Domain.UseCases;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using UniRx;
using App.Gateways;
using Domain.Contracts.Cache;
using Domain.UseCases.Api;
using Domain.UseCases.Api.Server;
using Domain.UseCases.Playing;

using Object = UnityEngine.Object;


using static Domain.Entities.Localization;
using App.Presentation.ToastComponent;
using Toast = App.Presentation.ToastComponent.Toast;

namespace App.Presentation.BadgesComponents
{
    public class TourBadgeExtraBehaviour : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// None means unbound; AvailableForDownload and AvailableForUpdate mean a download can
        /// start; Offline means cached locally; AnyProcess means a caching job is attached.
        /// </summary>
        public enum ExtraStatus
        {
            None,
            AvailableForDownload,
            AvailableForUpdate,
            Offline,
            AnyProcess
        }

        [SerializeField]
        private ProgressButtonsIconBundle iconBundle;
        [SerializeField]
        private GameObject progressButtonContainer;
        [SerializeField]
        private ProgressButton progressButton;
        [SerializeField]
        private TourBadgeContextMenu ctxMenu;


        /// <summary>
        /// Collects the command handlers and report listeners made while bound; Unbind clears it.
        /// </summary>
        public CompositeDisposable subs = new CompositeDisposable();


        /// <summary>
        /// Invoked by the context menu and the progress button. Their handlers exist only while
        /// bound, because SubscribeCommands adds them to subs.
        /// </summary>
        public ReactiveCommand Launch = new ReactiveCommand();
        public ReactiveCommand DownloadThis = new ReactiveCommand();
        public ReactiveCommand StopThis = new ReactiveCommand();
        public ReactiveCommand DeleteThis = new ReactiveCommand();

        [Inject]
        LaunchTourUseCase launcher;

        [Inject] IsDemoTourService IsDemoTourService;
        public ReactiveProperty<ExtraStatus> ExtraStat = new ReactiveProperty<ExtraStatus>();

        /// <summary>
        /// The bound tour's id, which is -1 after Unbind; the deprecation callback compares it with
        /// the id it started with.
        /// </summary>
        public int tourId;
        public string tourName;
        public CachingReport attachedProcess;
        [Inject]
        UltimateUiController uiCtrl;
        [Inject]
        DeleteTourCache deleteTourCache;
        [Inject]
        ITourCacheRecord rec;


        [Inject]
        CheckIfTourDeprecated checkIfTourDeprecated;
        
        
        [Inject]
        QueueCacheTourFiles queueCacheTourFiles;

        [Inject]
        Api api;

        /// <summary>
        /// The one pending one-shot click handler on the progress button, swapped between download
        /// and cancel as the status changes.
        /// </summary>
        IDisposable progressButtonClickSubs;

        /// <summary>
        /// Pending and Progress count as running; a Success, Faulted or Canceled report does not
        /// block a new download.
        /// </summary>
        public bool IsProcessing => attachedProcess != null
                                    && (attachedProcess.Status.Value == CachingReport.CachingReportStatus.Progress
                                        || attachedProcess.Status.Value == CachingReport.CachingReportStatus.Pending);


        /// <summary>
        /// SubscribeCommands runs first, so the status changes made below already reach the
        /// progress-button handlers. A queued job for the tour takes precedence over cache records.
        /// An offline record shows as Offline, and no record or a non-offline one offers a
        /// download.
        /// </summary>
        public void BindTourBadge(TourBadge badge)
        {
            tourId = badge.Id;
            tourName = badge.Title;
            SubscribeCommands();
            
            CachingReport report = queueCacheTourFiles.Get(tourId);
            if (report != null)
            {
                AttachReporter(report);
            }
            else
            {
                TourStateRecord? record = rec.Get(tourId);
                
                if (record == null)
                {
                    Online();
                }
                else
                {
                    if (record.Value.IsOffline)
                    {
                        Offline();
                        // This check runs after the badge has gone offline; if the tour is
                        // deprecated and the badge still shows it, the badge then switches to the
                        // update state.
                        var checkedTourId = tourId;
                        checkIfTourDeprecated.Execute(tourId)
                            .ContinueWith(deprecated =>
                            {
                                if (deprecated && tourId == checkedTourId)
                                {
                                    ShowDeprecated();
                                }
                            });
                    }
                    else
                    {
                        Online();
                    }
                }
            }
        }
        /// <summary>
        /// ReactiveProperty skips equal values, so the download-state handler in SubscribeCommands
        /// (saved progress, download click) runs only when the status actually changes to
        /// AvailableForDownload.
        /// </summary>
        void Online()
        {
            ExtraStat.Value = ExtraStatus.AvailableForDownload;
            progressButton.Icon = iconBundle.download;
            progressButtonContainer.SetActive(true);
        }
        void Offline()
        {
            progressButtonContainer.SetActive(false);
            ExtraStat.Value = ExtraStatus.Offline;
            progressButtonContainer.SetActive(false);
        }
        /// <summary>
        /// subs is cleared before ExtraStat returns to None, so this badge's own handlers no longer
        /// react; the context menu's separate subscription still receives None. The attached job is
        /// only detached here, and nothing here cancels it.
        /// </summary>
        public void Unbind()
        {
            progressButton.Progress = 0;
            progressButton.Icon = null;
            progressButtonContainer.SetActive(false);
            tourId = -1;
            subs.Clear();
            progressButtonClickSubs?.Dispose();
            attachedProcess = null;
            ExtraStat.Value = ExtraStatus.None;
        }
        void SubscribeCommands()
        {
            Launch.Subscribe(unit =>
            {
                uiCtrl.IntentToPlay(tourId);
            })
                .AddTo(subs);


            DownloadThis.Subscribe(unit => Download()).AddTo(subs);


            // Cancels the attached job and saves the bar's progress for this tour, which the
            // download-state handler later reads back through
            // TourBadgeExtraBehaviourProgressStorage.Get.
            StopThis.Subscribe(_ =>
                {
                    attachedProcess.Cancellation.Cancel();
                    TourBadgeExtraBehaviourProgressStorage.Set(tourId, progressButton.Progress);

                    ExtraStat.Value = ExtraStatus.AvailableForDownload;
                })
                .AddTo(subs);
            // Removes the cached tour and its saved progress, offers a download again, and shows a
            // confirmation toast.
            DeleteThis.Subscribe(async unit =>
                {
                    deleteTourCache.Execute(tourId);
                    TourBadgeExtraBehaviourProgressStorage.Del(tourId);

                    ExtraStat.Value = ExtraStatus.AvailableForDownload;
                    
                    Toast toast = new Toast();
                    toast.text = R.TourDeletedSuccessfully_f.Localized(tourName);
                    toast.Show();
                })
                .AddTo(subs);
            // The download-ready states show the progress button with the download icon and saved
            // progress, and arm it to start a download on the next click.
            ExtraStat.Where(x => x == ExtraStatus.AvailableForDownload || x == ExtraStatus.AvailableForUpdate)
                .Subscribe(status =>
                {
                    progressButtonContainer.SetActive(true);

                    progressButton.Icon = iconBundle.download;
                    progressButton.Progress = TourBadgeExtraBehaviourProgressStorage.Get(tourId);


                    ClickAsDownload();

                })
                .AddTo(subs);
            // While a job is attached, the button shows pause and its next click stops the job.
            ExtraStat.Where(x => x == ExtraStatus.AnyProcess)
                .Subscribe(status =>
                {
                    progressButton.Icon = iconBundle.pause;
                    progressButtonContainer.SetActive(true);
                    ClickAsCancel();
                })
                .AddTo(subs);
        }
        /// <summary>
        /// Does nothing while the attached job is pending or in progress. An existing queued report
        /// for the tour is reused; otherwise a job is enqueued with the API token, or with no token
        /// for a demo tour. With IsDemoTourService as shown, the token is always sent.
        /// </summary>
        async void Download()
        {
            if (IsProcessing)
            {
                return;
            }

            CachingReport cachingReport = queueCacheTourFiles.Get(tourId);

            if (cachingReport == null)
            {
                cachingReport = queueCacheTourFiles.Enqueue(new CacheTourFilesParams
                {
                    TourId = tourId,
                    AuthToken = await IsDemoTourService.Execute(tourId) ? null : api.Token,
                });
            }
  
            AttachReporter(cachingReport);
        }
        
        /// <summary>
        /// Take(1) makes each armed handler fire only once; the status change that follows re-arms
        /// the button.
        /// </summary>
        void ClickAsCancel()
        {
            progressButtonClickSubs?.Dispose();
            progressButtonClickSubs = progressButton.Click
                .Take(1)
                .Subscribe(x => StopThis.Execute());
        }

        void ClickAsDownload()
        {
            progressButtonClickSubs?.Dispose();
            progressButtonClickSubs = progressButton.Click
                .Take(1)
                .Subscribe(_ => DownloadThis.Execute());
        }


        /// <summary>
        /// Marks the badge busy, then mirrors the report onto the button. Skip(1) drops the first
        /// progress value emitted on subscription, so the bar keeps its current value until the job
        /// reports again. Status is followed without skipping, so an already finished report takes
        /// effect at once.
        /// </summary>
        void AttachReporter(CachingReport report)
        {
            ExtraStat.Value = ExtraStatus.AnyProcess;

            attachedProcess = report;
            attachedProcess.Progress.Skip(1).Subscribe(val =>
            {
                progressButton.Progress = val;
            }).AddTo(subs);
            attachedProcess.Status.Subscribe(status =>
            {
                Debug.Log($"Tour {tourId} Patch Status : {status}");
                // Success hides the button and marks the tour Offline. Faulted and Canceled
                // restore the download icon and state, which re-arms the download click. Each of
                // these three shows a toast. Pending and Progress change nothing, and an unknown
                // status throws.
                switch (status)
                {
                    case CachingReport.CachingReportStatus.Success:
                        progressButtonContainer.SetActive(false);
                        ExtraStat.Value = ExtraStatus.Offline;
                        
                        Toast downloadedToast = new Toast();
                        downloadedToast.text = R.TourDownloadedSuccesfully_f.Localized(tourName);
                        downloadedToast.Show();
                        break;
                    case CachingReport.CachingReportStatus.Faulted:
                        progressButton.Icon = iconBundle.download;

                        ExtraStat.Value = ExtraStatus.AvailableForDownload;
                        
                        Toast.ErrorToast(R.TourDownloadingFaulted_f2.Localized(tourName, attachedProcess.FaultedMessage), Toast.Short).Show();
                        break;
                    case CachingReport.CachingReportStatus.Canceled:
                        progressButton.Icon = iconBundle.download;
                        ExtraStat.Value = ExtraStatus.AvailableForDownload;

                        Toast pausedToast = new Toast();
                        pausedToast.text = R.TourDownloadingPaused_f.Localized(tourName);
                        pausedToast.Show();
                        break;
                    case CachingReport.CachingReportStatus.Pending:
                    case CachingReport.CachingReportStatus.Progress:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(status), status, null);
                }
            }).AddTo(subs);
        }
        /// <summary>
        /// Setting AvailableForUpdate runs the download-state handler, which sets the download icon
        /// and arms the download click; the second icon assignment puts the deprecated icon back
        /// afterwards.
        /// </summary>
        void ShowDeprecated()
        {
            progressButton.Icon = iconBundle.deprecated;
            ExtraStat.Value = ExtraStatus.AvailableForUpdate;
                                
            progressButton.Icon = iconBundle.deprecated;
            progressButtonContainer.SetActive(true);
        }
        /// <summary>
        /// Only right clicks open the context menu. The click's screen point is projected onto the
        /// badge's plane, then moved 5% of the way toward the main camera, so the menu sits
        /// slightly in front of the badge.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Right) return;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(
                (RectTransform) transform, 
                eventData.position, 
                Camera.main, 
                out Vector3 v);

            v += (Camera.main.transform.position - v) * .05f;
            TourBadgeContextMenu.Instance.Attach(v, this);
        }
    }
}
