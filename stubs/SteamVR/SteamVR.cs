// Device stand-in for SteamVR (the Valve.VR API, and the plugin's SteamVR_ classes, which it keeps in
// the global namespace): no headset until Headset.Connect is called (the start's --headset MODEL). A connected headset has two controllers, tracked and mapped to the hands; their
// render models are built from plain parts; their buttons are pressed by the typed command
// "press left|right BUTTON [FRAMES]".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using HTC.UnityPlugin.Vive;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR;

namespace Valve.VR
{
    public enum ETrackedControllerRole { Invalid = 0, LeftHand = 1, RightHand = 2, OptOut = 3 }

    public enum ETrackedDeviceClass { Invalid = 0, HMD = 1, Controller = 2, GenericTracker = 3, TrackingReference = 4 }

    public class CVRSystem
    {
        public ETrackedDeviceClass GetTrackedDeviceClass(uint index) =>
            Headset.Devices.TryGetValue(index, out var device) ? device.Class : ETrackedDeviceClass.Invalid;

        public ETrackedControllerRole GetControllerRoleForTrackedDeviceIndex(uint index) =>
            Headset.Devices.TryGetValue(index, out var device) ? device.Role : ETrackedControllerRole.Invalid;

        public uint GetTrackedDeviceIndexForControllerRole(ETrackedControllerRole role) =>
            Headset.Devices.Where(d => d.Value.Role == role).Select(d => d.Key).DefaultIfEmpty(OpenVR.k_unTrackedDeviceIndexInvalid).First();
    }

    public static class OpenVR
    {
        public const uint k_unTrackedDeviceIndexInvalid = 0xFFFFFFFF;
        public static CVRSystem System { get; } = new CVRSystem();
    }

    /// <summary>
    /// The headset stand-in: what is connected, and the command that presses its buttons.
    /// </summary>
    public static class Headset
    {
        internal sealed class Device
        {
            public ETrackedDeviceClass Class;
            public ETrackedControllerRole Role;
        }

        internal static readonly Dictionary<uint, Device> Devices = new Dictionary<uint, Device>();

        public static bool IsConnected => XRSettings.isDeviceActive;

        /// <summary>
        /// Connects a headset of the given model with a controller in each hand.
        /// </summary>
        public static void Connect(string model)
        {
            XRSettings.isDeviceActive = true;
            XRSettings.enabled = true;
            XRDevice.model = model;
            InputTracking.Positions[XRNode.Head] = Vector3.zero;
            InputTracking.Positions[XRNode.LeftEye] = new Vector3(-0.032f, 0f, 0f);
            InputTracking.Positions[XRNode.RightEye] = new Vector3(0.032f, 0f, 0f);
            Devices[0] = new Device { Class = ETrackedDeviceClass.HMD };
            Devices[1] = new Device { Class = ETrackedDeviceClass.Controller, Role = ETrackedControllerRole.LeftHand };
            Devices[2] = new Device { Class = ETrackedDeviceClass.Controller, Role = ETrackedControllerRole.RightHand };
            Devices[3] = new Device { Class = ETrackedDeviceClass.TrackingReference };
            Devices[4] = new Device { Class = ETrackedDeviceClass.TrackingReference };
            TypedCommands.Register("press", Press);
            // The runtime reports its devices once the program is running.
            EngineLoop.Schedule(LoopPhase.Update, () =>
            {
                ViveInput.Start();
                foreach (var index in Devices.Keys.ToList()) SteamVR_Events.DeviceConnected.Send((int)index, true);
                ViveRole.DefaultHandRoleHandler.Map(HandRole.LeftHand, 1);
                ViveRole.DefaultHandRoleHandler.Map(HandRole.RightHand, 2);
            });
        }

        /// <summary>
        /// Unplugs the headset and its controllers.
        /// </summary>
        public static void Disconnect()
        {
            ViveRole.DefaultHandRoleHandler.UnMap(HandRole.LeftHand);
            ViveRole.DefaultHandRoleHandler.UnMap(HandRole.RightHand);
            foreach (var index in Devices.Keys.ToList()) SteamVR_Events.DeviceConnected.Send((int)index, false);
            Devices.Clear();
            XRSettings.isDeviceActive = false;
            XRSettings.enabled = false;
            XRDevice.model = "";
            InputTracking.Positions.Clear();
        }

        private static void Press(string[] args)
        {
            var role = args[0] == "left" ? HandRole.LeftHand : args[0] == "right" ? HandRole.RightHand : throw new ArgumentException("left or right");
            var button = Enum.Parse<ControllerButton>(args[1], true);
            ViveInput.Press(role, button, args.Length > 2 ? int.Parse(args[2], CultureInfo.InvariantCulture) : 1);
        }
    }
}

public static class SteamVR_Events
{
    public class Event<T0, T1>
    {
        private readonly List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();

        public void Listen(UnityAction<T0, T1> action) => listeners.Add(action);
        public void Remove(UnityAction<T0, T1> action) => listeners.Remove(action);

        public void Send(T0 arg0, T1 arg1)
        {
            foreach (var listener in listeners.ToArray()) listener(arg0, arg1);
        }
    }

    public static readonly Event<int, bool> DeviceConnected = new Event<int, bool>();
    public static readonly Event<SteamVR_RenderModel, bool> RenderModelLoaded = new Event<SteamVR_RenderModel, bool>();
}

public class SteamVR_TrackedObject : MonoBehaviour
{
    public enum EIndex { None = -1, Hmd = 0, Device1, Device2, Device3, Device4, Device5, Device6, Device7, Device8 }

    public EIndex index;
    public Transform origin;
}

/// <summary>
/// Builds the tracked controller's model from plain parts (body, trigger, grip, trackpad,
/// button), each with a renderer and an attach point, and reports it loaded.
/// </summary>
public class SteamVR_RenderModel : MonoBehaviour
{
    public static readonly string[] Parts = { "body", "trigger", "grip", "trackpad", "button" };

    public SteamVR_TrackedObject.EIndex index = SteamVR_TrackedObject.EIndex.None;
    public Shader shader;

    private void OnEnable()
    {
        if (!Valve.VR.Headset.Devices.TryGetValue((uint)index, out var device) || device.Class != Valve.VR.ETrackedDeviceClass.Controller) return;
        if (transform.childCount == 0)
        {
            var material = new Material(shader ?? Shader.Find("Standard"));
            foreach (var part in Parts)
            {
                var go = new GameObject(part);
                go.transform.SetParent(transform, false);
                go.AddComponent<MeshFilter>();
                go.AddComponent<MeshRenderer>().sharedMaterial = material;
                new GameObject("attach").transform.SetParent(go.transform, false);
            }
        }
        SteamVR_Events.RenderModelLoaded.Send(this, true);
    }
}

public static class SteamVR_Controller
{
    public class Device
    {
        private readonly uint index;
        public Device(uint index) { this.index = index; }
        public bool hasTracking => Valve.VR.Headset.Devices.ContainsKey(index);
    }

    public static Device Input(int index) => new Device((uint)index);
}

