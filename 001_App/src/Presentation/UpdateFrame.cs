using App.Presentation.ModalComponent;
using Domain.Entities;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation
{
    /// <summary>
    /// Offers a new version: download opens its link, skip dismisses it; a critical update has no
    /// skip.
    /// </summary>
    public class UpdateFrame : ModalContent
    {
        public ReactiveCommand IntentToSkip = new ReactiveCommand();
        public ReactiveCommand IntentToDownload = new ReactiveCommand();

        [SerializeField] private TextMeshProUGUI message;
        [SerializeField] private Button skipButton;
        [SerializeField] private TextMeshProUGUI skipText;
        [SerializeField] private Button downloadButton;
        [SerializeField] private TextMeshProUGUI downloadText;

        private bool isCritical;

        public bool IsCritical
        {
            get => isCritical;
            set
            {
                isCritical = value;
                skipButton.gameObject.SetActive(!value);
            }
        }

        public string Message
        {
            set => message.text = value;
        }

        private void Awake()
        {
            modal.SetTitle(R.UpdateFrameTitle.Localized());
            skipText.text = R.UpdateFrameSkipButton.Localized();
            downloadText.text = R.UpdateFrameDownloadButton.Localized();

            skipButton.OnClickAsObservable().Subscribe(_ => IntentToSkip.Execute());
            downloadButton.OnClickAsObservable().Subscribe(_ => IntentToDownload.Execute());
            // Closing the modal skips, unless the update is critical.
            modal.Close.Where(_ => !IsCritical).Subscribe(_ => IntentToSkip.Execute());
        }
    }
}
