/*
 * Modal for launching a tour from typed text. Pressing submit parses the text with
 * TourIdRegexExtractor. On failure it shows a localized error; on success it emits LaunchIntent
 * with the id and then Close. The error is hidden again each time the frame is enabled.
 */
using Domain.Entities;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System;

namespace App.Presentation
{
    public class LaunchByIdFrame : ModalComponent.ModalContent
    {
        public ReactiveCommand<int> LaunchIntent = new ReactiveCommand<int>();
        public ReactiveCommand Close = new ReactiveCommand();

        [SerializeField] private Button submitButton;
        [SerializeField] private TMP_InputField Input;
        [Inject] private UltimateUiController ultimateUiController;
        [Inject] private MonitorSpaceRouter monitorSpaceRouter;

        [SerializeField] private TextMeshProUGUI errorMessage;

        private void Awake()
        {
            // The modal's own close control is forwarded to Close, so listeners handle both ways
            // of dismissing through one command.
            modal.Close.Subscribe(unit => { Close.Execute(); });
            modal.SetTitle(Localization.Localized(R.LaunchByIdModalTitle));
            submitButton.OnClickAsObservable().Subscribe(_ =>
            {
                var tourId = TourIdRegexExtractor.Execute(Input.text);

                if (!tourId.HasValue)
                {
                    errorMessage.text = Localization.Localized(R.InvalidTourId);
                    errorMessage.gameObject.SetActive(true);
                    return;
                }
                
                // LaunchIntent fires before Close, so subscribers see the id before the frame is
                // dismissed.
                LaunchIntent.Execute(tourId.Value);
                Close.Execute();
            });
        }

        private void OnEnable()
        {
            errorMessage.gameObject.SetActive(false);
        }
    }

    public static class TourIdRegexExtractor
    {
        /// <summary>
        /// A link match wins over any other number in the text. For "see 12 then" + a tour link
        /// with id 345, FromTourLink returns 345. For plain "tour 42 room 7" the link fails, and
        /// the first digit run gives 42.
        /// </summary>
        public static int? Execute(string input)
        {
            int? result = FromTourLink(input);
            if (result.HasValue) return result.Value;

            result = FromFirstNumber(input);
            return result;
        }

        private static int? FromTourLink(string input)
        {
            var match = System.Text.RegularExpressions.Regex.Match(
                input, @"\s*https?:\/\/velvovex.com\/tour\/(\d+)\s*"
            );

            // When no link matches, either this group check or the failed parse of the empty group
            // yields null. The pattern is not anchored, so a link anywhere in the text counts.
            if (match.Groups.Count < 2) return null;

            if (int.TryParse(match.Groups[1].Value, out var id))
                return id;

            return null;
        }
        private static int? FromFirstNumber(string input)
        {
            var match = System.Text.RegularExpressions.Regex.Match(
                input, @"\d+"
            );

            // An empty match value means no digits were found. A digit run too large for int fails
            // TryParse and also gives null.
            if (string.IsNullOrEmpty(match.Value)) return null;

            if (int.TryParse(match.Value, out var id))
                return id;

            return null;
        }

    }
}
