/*
 * Reports whether Unity's XR settings currently have an active headset device.
 */
using UnityEngine.XR;

namespace App.Gateways
{
    public class HasHeadsetRepository
    {
        public bool Has => XRSettings.isDeviceActive;
    }
}
