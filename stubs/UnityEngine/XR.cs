// Stand-in for the Unity engine: the XR settings, device and tracking. There is no headset unless
// the device stand-in (stubs/SteamVR) connects one.
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public enum XRNode { LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand, GameController, TrackingReference, HardwareTracker }

    public static class XRSettings
    {
        public static bool isDeviceActive { get; internal set; }
        public static bool enabled { get; set; }
    }

    public static class XRDevice
    {
        public static string model { get; internal set; } = "";
    }

    public static class InputTracking
    {
        internal static readonly Dictionary<XRNode, Vector3> Positions = new Dictionary<XRNode, Vector3>();

        public static bool disablePositionalTracking { get; set; }

        public static Vector3 GetLocalPosition(XRNode node) =>
            Positions.TryGetValue(node, out var position) ? position : Vector3.zero;
    }
}
