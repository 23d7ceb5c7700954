/*
 * Shows and hides text hints on one SteamVR controller render model. Start continues only when the
 * detected headset type matches the serialized hardwareType. It then listens for that model to
 * load and hides the hints on any controller input while they are shown. An EnableHints call made
 * before the load only sets scheduledHintEnabling, and the load listener replays it. DisableHints
 * cancels such a pending request.
 */
using System;
using Domain.Entities;
using UniRx;
using UnityEngine;
using Valve.VR;

namespace App.Gateways.VrStuff
{
    public class HintStarter : MonoBehaviour
    {
        [SerializeField] private SteamVR_RenderModel renderModel;
        [SerializeField] private RenderModelHint renderModelHint;
        [SerializeField] private HintScriptableObject hintsBundle;
        [SerializeField] private VrController ctrl;
        [SerializeField] private TourLauncher.Vr.HardwareTypeChecker.HardwareType hardwareType = default;

        /// <summary>
        /// Latches true on the first successful load event for renderModel, and later events are
        /// ignored, so it never returns to false.
        /// </summary>
        private bool ModelLoaded;
        public bool scheduledHintEnabling = false;
        public bool hintsEnabled = false;
        private UnityEngine.Events.UnityAction<SteamVR_RenderModel, bool> modelLoaded;

        void Start()
        {
            if (TourLauncher.Vr.HardwareTypeChecker.Check() != hardwareType)
            {
                return;
            }

            SteamVR_Events.RenderModelLoaded.Listen(modelLoaded = (mdl, b) =>
            {
                if (ModelLoaded)
                {
                    return;
                }

                // Events for other models leave it false; if a request is pending, EnableHints
                // then only sets the schedule again.
                ModelLoaded = b && mdl.gameObject == renderModel.gameObject;

                if (scheduledHintEnabling)
                {
                    EnableHints();
                }
            });

            // Directional changes other than None count as input, and so do both the press and the
            // release of grip and trigger.
            ctrl.Button.Where(b => b != VrController.VrButton.None)
                .Select(_ => true)
                .Merge(ctrl.Grip, ctrl.Trigger)
                .Where(_ => hintsEnabled)
                .Subscribe((_) =>
                {
                    DisableHints();
                });
        }

        private void OnDestroy()
        {
            SteamVR_Events.RenderModelLoaded.Remove(modelLoaded);
        }

        public void EnableHints()
        {
            if (!ModelLoaded)
            {
                scheduledHintEnabling = true;

                return;
            }
            scheduledHintEnabling = false;

            foreach (var hint in hintsBundle.hints)
            {
                // When the Cfg.UmpEnabled setting is off, the HintFire hint shows the AllHintFire
                // text instead, at the same key and offset.
                if (hint.Message == R.HintFire && !Configuration.Value<bool>(Cfg.UmpEnabled))
                {
                    renderModelHint.ShowHint(hint.key, Localization.Localized(R.AllHintFire), hint.Offset);
                    
                    continue;
                }
                
                renderModelHint.ShowHint(hint.key, Localization.Localized(hint.Message), hint.Offset);
            }

            hintsEnabled = true;
        }

        public void DisableHints()
        {
            scheduledHintEnabling = false;

            if (!ModelLoaded)
            {
                return;
            }

            foreach (var hint in hintsBundle.hints)
            {
                renderModelHint.HideHint(hint.key);
            }

            hintsEnabled = false;
        }
    }
}
