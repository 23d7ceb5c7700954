/*
 * Decides whether controller hints may be shown and for which hand, and passes each hint to
 * HintShowAndHide for a given model transform. Start reads the hint mode from configuration and
 * picks the left and right hint lists by headset type. TryShow shows a hand's list unless a hint
 * mode or an unknown headset has blocked hints. HideAll hides the list and, in the Once and
 * OncePerLaunch modes, blocks later TryShow calls. In Once mode a PlayerPrefs key carries the
 * block across launches.
 */
using App.Presentation;
using Domain.Entities;
using HTC.UnityPlugin.Vive;
using UnityEngine;
using Zenject;

namespace App.Gateways.VrStuff.Hints
{
    public class HintBehaviour : MonoBehaviour
    {
        [Inject] UltimateUiController ultimateUiController;
        
        private HintMode hintMode;
        private const string HintOnceKey = "hintOnce";
        
        [SerializeField] private HintShowAndHide hintHelper;
        [SerializeField] private HintScriptableObject viveLeftHints;
        [SerializeField] private HintScriptableObject viveRightHints;
        [SerializeField] private HintScriptableObject oculusLeftHints;
        [SerializeField] private HintScriptableObject oculusRightHints;
        
        private System.Collections.Generic.IEnumerable<Hint> hintsLeft;
        private System.Collections.Generic.IEnumerable<Hint> hintsRight;

        /// <summary>
        /// Any one of these flags blocks TryShow; HideAll ignores all of them.
        /// </summary>
        private bool isDisabledByOnce;
        private bool isDisabledByPerLaunch;
        private bool isDisabledByError;
        
        private void Start()
        {
            hintMode = Configuration.Value<HintMode>(Cfg.HintMode);

            // A key saved by an earlier HideAll in Once mode disables hints for this whole launch.
            if ((hintMode == HintMode.Once)
                && PlayerPrefs.HasKey(HintOnceKey))
            {
                isDisabledByOnce = true;
            }
            // Any other mode removes the key, so switching back to Once later shows the hints
            // again.
            if (hintMode != HintMode.Once)
            {
                PlayerPrefs.DeleteKey(HintOnceKey);
            }

            switch (TourLauncher.Vr.HardwareTypeChecker.Check())
            {
                case TourLauncher.Vr.HardwareTypeChecker.HardwareType.Oculus:
                    hintsLeft = oculusLeftHints.hints;
                    hintsRight = oculusRightHints.hints;
                    break;
                
                case TourLauncher.Vr.HardwareTypeChecker.HardwareType.Vive:
                    hintsLeft = viveLeftHints.hints;
                    hintsRight = viveRightHints.hints;
                    break;
                
                default:
                    // Unknown headsets never show hints; their hint lists are empty, so HideAll
                    // hides nothing.
                    hintsLeft = hintsRight = System.Linq.Enumerable.Empty<Hint>();
                    isDisabledByError = true;
                    break;
            }
        }

        public bool TryShow(Transform hintable, HandRole role)
        {
            // Returns false without showing anything when there is no model transform or hints are
            // blocked. True means the list was walked, even if some keys were not found.
            if (hintable == null)
            {
                return false;
            }
            
            if (isDisabledByOnce
                || isDisabledByPerLaunch
                || isDisabledByError
            )
            {
                return false;
            }

            foreach (var hint in role == HandRole.LeftHand ? hintsLeft : hintsRight)
            {
                // Without Cfg.UmpEnabled, the HintFire hint is shown through a new Hint that
                // carries AllHintFire, so the serialized list entry is not modified.
                if (hint.Message == R.HintFire && !Configuration.Value<bool>(Cfg.UmpEnabled))
                {
                    hintHelper.Show(new Hint()
                    {
                        key = hint.key, Message = R.AllHintFire, Offset = hint.Offset
                    }, hintable);
                    
                    continue;
                }
                
                hintHelper.Show(hint, hintable);
            }
            
            return true;
        }

        public void HideAll(Transform hintable, HandRole role)
        {
            if (hintable == null)
            {
                return;
            }
            
            foreach (var hint in role == HandRole.LeftHand ? hintsLeft : hintsRight)
            {
                hintHelper.Hide(hint.key, hintable);
            }

            if (hintMode == HintMode.Once)
            {
                // Only the key's presence is checked in Start, so an empty value is enough; this
                // launch stops showing them at once.
                PlayerPrefs.SetString(HintOnceKey, string.Empty);
                isDisabledByOnce = true;
            }

            // OncePerLaunch only sets a field, so the block lasts as long as this component and
            // nothing is saved.
            if (hintMode == HintMode.OncePerLaunch)
            {
                isDisabledByPerLaunch = true;
            }
        }
    }
}
