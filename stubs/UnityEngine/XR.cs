// Stand-in for the Unity engine: the XR settings. There is no headset unless the start is given one.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool isDeviceActive { get; internal set; }
        public static bool enabled { get; set; }
    }
}
