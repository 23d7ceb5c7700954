/*
 * Builds the button sets for the tour player and the lobby and installs them under this object.
 * Each scheme method is an iterator, so its buttons are created only when ApplyScheme enumerates
 * it, after the old children are destroyed. Each toggle watches a value to pick its icon and flips
 * that value, or asks for the opposite state, when clicked. The name given to each button becomes
 * its tooltip text.
 */
using System.Collections.Generic;
using App.Gateways;
using App.Gateways.TourLauncher;
using App.Presentation.TooltipComponents;
using Core;
using Core.TourModules.AudioModule;
using Core.TourModules.DollhouseModule;
using Core.Utils.TourMetaDataDeserializing;
using Domain.Entities;
using UniRx;
using UnityEngine;
using Zenject;

namespace App.Presentation.ButtonsBarComponents
{
    public class ButtonsBar : MonoBehaviour
    {
        [SerializeField] private ButtonsBarScriptableObject barScriptable;
        [SerializeField] private ManipulatingManager manipulatingManager;
        [SerializeField] private UltimateUiController uiController;
        [SerializeField] private MonitorSpaceRouter monitorSpaceRouter;

        /// <summary>
        /// Decides whether a VR/TV toggle is added to either scheme.
        /// </summary>
        [Inject] private HasHeadsetRepository HasHeadsetRepository;

        private static GameObject CreateVRTVModeToggle(ButtonsBarScriptableObject scr, ManipulatingManager man)
        {
            // ObserveEveryValueChanged checks IsInVr once per frame; BarToggle.Create ties the
            // resulting property to the button.
            var propEveryFrame = man
                .ObserveEveryValueChanged(x => x.IsInVr)
                .ToReactiveProperty();

            // The icon is HeadsetOff while in VR and HeadsetOn otherwise.
            var toggle = BarToggle.Create(scr.Prefab, propEveryFrame, scr.HeadsetOff, scr.HeadsetOn);
            toggle.name = R.Tooltip_VRTV_Mode.Localized();
            toggle.OnToggle.Subscribe(unit => { man.Switch(); });
            
            return toggle.gameObject;
        }

        private static GameObject CreateFullScreenToggle(ButtonsBarScriptableObject scr, UltimateUiController ui)
        {
            // Only Fullscreen maps to true; any other screen mode counts as windowed.
            var propEveryFrame = ui
                .ObserveEveryValueChanged(x => x.screenMode)
                .Select(x => x == UltimateUiController.ScreenMode.Fullscreen)
                .ToReactiveProperty();

            var toggle = BarToggle.Create(scr.Prefab, propEveryFrame, scr.FullscreenOff, scr.FullscreenOn);
            toggle.name = R.Tooltip_Fullscreen.Localized();
            toggle.OnToggle.Subscribe(unit =>
            {
                // Windowed goes to Fullscreen, and any other mode goes back to Windowed.
                ui.SetScreenMode(ui.screenMode == UltimateUiController.ScreenMode.Windowed
                        ? UltimateUiController.ScreenMode.Fullscreen
                        : UltimateUiController.ScreenMode.Windowed);
            });
            
            return toggle.gameObject;
        }

        /// <summary>
        /// Order: sound if the meta has audio, dollhouse if it has one, VR/TV if a headset is
        /// present, then fullscreen and quit; modules are fetched only when the sequence is
        /// enumerated.
        /// </summary>
        public IEnumerable<GameObject> GetPlayBarScheme(ITourObject tour, TourMetaData meta)
        {
            if (meta.Audio != null)
            {
                var audioModule = tour.GetModule<AudioModule>();

                var propEveryFrame = audioModule
                    .ObserveEveryValueChanged(x => x.Mute)
                    .ToReactiveProperty();

                var toggle = BarToggle.Create(barScriptable.Prefab, propEveryFrame, barScriptable.SoundOff, barScriptable.SoundOn);
                toggle.name = R.Tooltip_Sound.Localized();
                toggle.OnToggle.Subscribe(unit =>
                {
                    audioModule.Mute = !audioModule.Mute;
                });
                yield return toggle.gameObject;
            }

            if (meta.HasDollhouse)
            {
                var dollModule = tour.GetModule<DollhouseModule>();

                bool IsDollhouseSide(DollhouseModule.DollhouseModuleTransactionState state) => state switch
                {
                    DollhouseModule.DollhouseModuleTransactionState.ToRegularBegin => true,
                    DollhouseModule.DollhouseModuleTransactionState.ToDollhouseEnd => true,
                    DollhouseModule.DollhouseModuleTransactionState.ToDollhouseBegin => false,
                    DollhouseModule.DollhouseModuleTransactionState.ToRegularEnd => false,
                    _ => throw new System.ArgumentException()
                };

                // TransactionState pushes its own changes, so this toggle needs no per-frame
                // polling.
                var prop = dollModule
                    .TransactionState
                    .Select(IsDollhouseSide)
                    .ToReactiveProperty();

                var toggle = BarToggle.Create(barScriptable.Prefab, prop, barScriptable.Regular, barScriptable.Dollhouse);
                toggle.name = R.Tooltip_RegularDollhouse.Localized();
                toggle.OnToggle.Subscribe(unit =>
                {
                    // A click at ToRegularBegin, for example, reads as the dollhouse side and
                    // calls ToRegular.
                    if (IsDollhouseSide(dollModule.TransactionState.Value))
                        dollModule.ToRegular();
                    else
                        dollModule.ToDollhouse();
                });
                yield return toggle.gameObject;
            }
            
            if (HasHeadsetRepository.Has)
            {
                yield return CreateVRTVModeToggle(barScriptable, manipulatingManager);
            }

            yield return CreateFullScreenToggle(barScriptable, uiController);

                
            // In a tour, quitting goes through IntentToLobby; the lobby's quit button calls
            // ApplicationQuit instead.
            var quitButton = BarButton.Create(barScriptable.Prefab, barScriptable.Quit, uiController.IntentToLobby);
            quitButton.name = R.Tooltip_Quit.Localized();

            yield return quitButton;
        }


        public IEnumerable<GameObject> GetLobbyBarScheme()
        {
            var settingsButton = BarButton.Create(barScriptable.Prefab, barScriptable.Settings,  monitorSpaceRouter.OpenSettingsModal);
            settingsButton.name = R.Tooltip_Settings.Localized();
            yield return settingsButton;

            var openTourByIdButton = BarButton.Create(barScriptable.Prefab, barScriptable.LaunchTourById, monitorSpaceRouter.OpenLaunchByIdModal);
            openTourByIdButton.name = R.Tooltip_LaunchTourById.Localized();
            yield return openTourByIdButton;


            if (HasHeadsetRepository.Has)
            {
                yield return CreateVRTVModeToggle(barScriptable, manipulatingManager);
            }
            
            yield return CreateFullScreenToggle(barScriptable, uiController);


            var quitButton = BarButton.Create(barScriptable.Prefab, barScriptable.Quit, uiController.ApplicationQuit);
            quitButton.name = R.Tooltip_Quit.Localized();
            yield return quitButton;
        }


        public void ApplyScheme(IEnumerable<GameObject> scheme)
        {
            // Destroy takes effect at the end of the frame, so removing children while iterating
            // the transform does not disturb the loop.
            foreach (Transform child in gameObject.transform)
            {
                Destroy(child.gameObject);
            }

            foreach (var item in scheme)
            {
                // Setting parent keeps each button's world position; the scheme's buttons are only
                // created now, as the loop pulls them.
                item.transform.parent = gameObject.transform;
                // Every item needs a Tooltip component; its text is the name each creation step
                // assigned.
                item.GetComponent<Tooltip>().Text = item.name;
            }
        }
    }
}
