/*
 * On every GUI pass, draws a label saying whether the devices at indices 0, 1 and 2 and the left-
 * and right-hand controllers found in Awake have tracking.
 */
using UnityEngine;
using App.Gateways.VrStuff;
using Valve.VR;

namespace App.Presentation.Tmp
{
    public class SteamVR_Status : MonoBehaviour
    {

        /// <summary>
        /// Handles for fixed device indices are taken in field initializers, which run before
        /// Awake.
        /// </summary>
        readonly SteamVR_Controller.Device hmd = SteamVR_Controller.Input(0);
        readonly SteamVR_Controller.Device stationLeft = SteamVR_Controller.Input(1);
        readonly SteamVR_Controller.Device stationRight = SteamVR_Controller.Input(2);
        SteamVR_Controller.Device ctrlLeft;
        SteamVR_Controller.Device ctrlRight;

        void Awake()
        {
            ctrlLeft = UltimateVrUtils.GetControllerDevice(ETrackedControllerRole.LeftHand);
            ctrlRight = UltimateVrUtils.GetControllerDevice(ETrackedControllerRole.RightHand);
        }

        void OnGUI()
        {
            // Controller lookups may be null, so their state prints empty instead of throwing.
            GUILayout.Label(string.Format("Hmd = {0} \n Left ctrl : {1} \n Right ctrl : {2} \n Stations : {3}/{4}", hmd.hasTracking, ctrlLeft?.hasTracking, ctrlRight?.hasTracking, stationLeft.hasTracking, stationRight.hasTracking));
        }
    }
}
