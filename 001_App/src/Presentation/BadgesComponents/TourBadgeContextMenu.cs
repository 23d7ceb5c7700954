/*
 * Right-click context menu shared by all tour badges, offering launch, download/update/stop and
 * delete. A badge calls Attach, which moves the menu to a world position, remembers the badge and
 * follows its ExtraStat. From that status the menu enables or dims each button and rewires the
 * middle one. The top and bottom buttons are wired once in Start and act on whichever badge is
 * attached at click time. The menu hides itself on the next left mouse button release.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using TMPro;
using Domain.Entities;
using static Domain.Entities.Localization;

namespace App.Presentation.BadgesComponents
{
    public class TourBadgeContextMenu : MonoBehaviour
    {
        static TourBadgeContextMenu instance;
        /// <summary>
        /// The instance is found in the scene on first access, and its first child is activated at
        /// that point.
        /// </summary>
        public static TourBadgeContextMenu Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<TourBadgeContextMenu>();
                    instance.transform.GetChild(0).gameObject.SetActive(true);
                }
                return instance;
            }
        }
        [SerializeField]
        private Button launch;
        [SerializeField]
        private TextMeshProUGUI launchText;
        [SerializeField]
        private Button act;
        [SerializeField]
        private TextMeshProUGUI actText;
        [SerializeField]
        private Button delete;
        [SerializeField]
        private TextMeshProUGUI deleteText;
        private TourBadgeExtraBehaviour extra;
        private IDisposable statusSubscription;
        public void Attach(Vector3 position, TourBadgeExtraBehaviour ex)
        {
            gameObject.SetActive(true);
            transform.position = position;
            extra = ex;
            deleteText.text = R.CtxDeleteFromDisk.Localized();
            launchText.text = R.CtxLaunchOnline.Localized();
            // Each Attach adds a one-shot watcher: the first left mouse release after this call
            // hides the menu.
            Observable.EveryUpdate().Where(_ => Input.GetMouseButtonUp(0)).Take(1).Subscribe(_ =>
            {
                gameObject.SetActive(false);
            });

            // Each Attach replaces the status subscription, so only the attached badge drives the
            // buttons.
            statusSubscription?.Dispose();
            statusSubscription = extra.ExtraStat.Subscribe(status =>
            {
                // None dims all buttons. Download and update both offer launch plus the middle
                // action, with delete enabled only for an update. Offline shows a dimmed
                // Downloaded label with launch and delete. AnyProcess leaves only Stop. Any other
                // value throws.
                switch (status)
                {
                    case TourBadgeExtraBehaviour.ExtraStatus.None:
                        SetActiveTopButton(false);
                        SetActiveMidButton(false);
                        SetActiveBottomButton(false);
                        break;
                    case TourBadgeExtraBehaviour.ExtraStatus.AvailableForDownload:
                        SetActiveTopButton(true);
                        SetMidButton(unit => extra.DownloadThis.Execute(), R.CtxDownload.Localized(), active: true);
                        SetActiveBottomButton(false);
                        break;
                    case TourBadgeExtraBehaviour.ExtraStatus.AvailableForUpdate:
                        SetActiveTopButton(true);
                        SetMidButton(unit => extra.DownloadThis.Execute(), R.CtxUpdate.Localized(), active: true);
                        SetActiveBottomButton(true);
                        break;
                    case TourBadgeExtraBehaviour.ExtraStatus.Offline:
                        SetActiveTopButton(true);
                        SetMidButton(unit => { }, R.CtxDownloaded.Localized(), active: false);
                        SetActiveBottomButton(true);
                        break;
                    case TourBadgeExtraBehaviour.ExtraStatus.AnyProcess:
                        SetActiveTopButton(false);
                        SetMidButton(unit => extra.StopThis.Execute(), R.CtxStop.Localized(), active: true);
                        SetActiveBottomButton(false);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(status), status, null);
                }
            });
        }
        IDisposable midButtonSubscription;
        /// <summary>
        /// Replaces the middle button's click handler. The previous subscription is disposed first,
        /// so a click runs only the newest action.
        /// </summary>
        public void SetMidButton(Action<Unit> action, string caption, bool active = true)
        {
            actText.text = caption;
            midButtonSubscription?.Dispose();
            midButtonSubscription = act.OnClickAsObservable().Subscribe(action);
            SetActiveMidButton(active);
        }
        /// <summary>
        /// An inactive button stays visible but is not interactable, and its label fades to 30%
        /// alpha; an active one gets full alpha.
        /// </summary>
        public static void SetActiveButton(Button btn, TextMeshProUGUI text, bool active)
        {
            btn.interactable = active;
            Color c = text.color;
            c.a = active ? 1 : .3f;
            text.color = c;
        }
        public void SetActiveTopButton(bool active) => SetActiveButton(launch, launchText, active);
        public void SetActiveMidButton(bool active) => SetActiveButton(act, actText, active);
        public void SetActiveBottomButton(bool active) => SetActiveButton(delete, deleteText, active);
        void Start()
        {
            // These handlers read extra when clicked, so they act on the badge from the latest
            // Attach.
            launch.OnClickAsObservable().Subscribe(unit => extra.Launch.Execute());
            delete.OnClickAsObservable().Subscribe(unit => extra.DeleteThis.Execute());
        }
    }
}
