/*
 * Classifies the connected headset by substrings of XRDevice.model: an empty or null model means
 * None, and a model that matches nothing means Unknown.
 */
using UnityEngine;
using UnityEngine.XR;

namespace App.Gateways.TourLauncher.Vr
{
    public class HardwareTypeChecker
    {
        public enum HardwareType
        {
            Oculus,
            Vive,
            Unknown,
            None
        }

        public static HardwareType Check()
        {
            var model = XRDevice.model;

            if (string.IsNullOrEmpty(model))
            {
                return HardwareType.None;
            }

            // Contains is case-sensitive, so the upper-case VIVE_Pro check below catches models
            // this one misses. Vive is tested before Oculus.
            if (model.Contains("Vive"))
            {
                return HardwareType.Vive;
            }

            if (model.Contains("VIVE_Pro"))
            {
                return HardwareType.Vive;
            }

            if (model.Contains("Oculus"))
            {
                return HardwareType.Oculus;
            }

            return HardwareType.Unknown;
        }
    }
}
