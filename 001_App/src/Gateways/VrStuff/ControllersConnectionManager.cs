/*
 * Tracks which SteamVR tracked-device indices are the left and right hand controllers and exposes
 * them as reactive properties that hold STUB_INDEX (-1) while a slot is empty. Awake registers one
 * listener on SteamVR's device-connected event. The listener ignores non-controller devices, asks
 * OpenVR for the controller's role and routes connects and disconnects to the handlers. OnDestroy
 * removes that same listener.
 */
using UnityEngine;
using UnityEngine.Events;
using UniRx;
using Valve.VR;

namespace App.Gateways.VrStuff
{
    public class ControllersConnectionManager : MonoBehaviour
    {
        public readonly ReactiveProperty<int> LeftCtrl = new ReactiveProperty<int>(STUB_INDEX);
        public readonly ReactiveProperty<int> RightCtrl = new ReactiveProperty<int>(STUB_INDEX);

        public const int STUB_INDEX = -1;

        private UnityAction<int, bool> deviceConnected;

        /// <summary>
        /// A controller reported without a role takes the right slot while it is empty, otherwise
        /// the left, even when the left is already filled.
        /// </summary>
        ETrackedControllerRole HandleInvalidRole()
        {
            if (RightCtrl.Value == STUB_INDEX)
                return ETrackedControllerRole.RightHand;

            return ETrackedControllerRole.LeftHand;
        }

        void ControllerConnected(int index, ETrackedControllerRole role)
        {
            if (role == ETrackedControllerRole.Invalid)
            {
                role = HandleInvalidRole();
                Debug.Log($"!!! Был подключен контроллер {index} без роли. Назначено {role}");
            }

            if (role == ETrackedControllerRole.LeftHand)
                LeftCtrl.Value = index;

            if (role == ETrackedControllerRole.RightHand)
                RightCtrl.Value = index;
        }

        void ControllerDisconnected(int index)
        {
            // A disconnect clears whichever slot holds that index; any other index leaves both
            // slots unchanged.
            if (index == LeftCtrl.Value) LeftCtrl.Value = STUB_INDEX;
            if (index == RightCtrl.Value) RightCtrl.Value = STUB_INDEX;
        }

        void Awake()
        {
            SteamVR_Events.DeviceConnected.Listen(deviceConnected = new UnityAction<int, bool>((int index, bool connected) =>
            {
                if (OpenVR.System.GetTrackedDeviceClass((uint) index) != ETrackedDeviceClass.Controller) return;

                var role = OpenVR.System.GetControllerRoleForTrackedDeviceIndex((uint) index);

                if (connected)
                    ControllerConnected(index, role);
                else
                    ControllerDisconnected(index);
            }));
        }

        private void OnDestroy()
        {
            SteamVR_Events.DeviceConnected.Remove(deviceConnected);
        }
    }
}
