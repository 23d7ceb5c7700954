// Device stand-in for Vive Input Utility (HTC.UnityPlugin): controller button and axis state of the
// headset stand-in's controllers, role mapping, and the pointer raycaster.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HTC.UnityPlugin.Vive
{
    public enum HandRole { RightHand = 0, LeftHand = 1 }

    public enum ControllerButton { None, Trigger, Grip, Menu, Pad, DPadUp, DPadDown, DPadLeft, DPadRight }

    public enum ControllerAxis { None, Trigger, PadX, PadY, JoystickX, JoystickY }

    public static class ViveInput
    {
        private static readonly HashSet<(HandRole, ControllerButton)> Pressed = new HashSet<(HandRole, ControllerButton)>();
        private static HashSet<(HandRole, ControllerButton)> pressedBefore = new HashSet<(HandRole, ControllerButton)>();
        private static readonly Dictionary<(HandRole, ControllerButton), List<Action>> DownListeners = new Dictionary<(HandRole, ControllerButton), List<Action>>();
        private static readonly Dictionary<(HandRole, ControllerButton), List<Action>> UpListeners = new Dictionary<(HandRole, ControllerButton), List<Action>>();
        private static readonly Queue<Action> Steps = new Queue<Action>();

        public static void AddPressDown(HandRole role, ControllerButton button, Action callback) => Listeners(DownListeners, role, button).Add(callback);
        public static void AddPressUp(HandRole role, ControllerButton button, Action callback) => Listeners(UpListeners, role, button).Add(callback);

        private static List<Action> Listeners(Dictionary<(HandRole, ControllerButton), List<Action>> all, HandRole role, ControllerButton button)
        {
            if (!all.TryGetValue((role, button), out var list)) all[(role, button)] = list = new List<Action>();
            return list;
        }

        public static bool GetPressDown(HandRole role, ControllerButton button) => Pressed.Contains((role, button)) && !pressedBefore.Contains((role, button));
        public static bool GetPressUp(HandRole role, ControllerButton button) => !Pressed.Contains((role, button)) && pressedBefore.Contains((role, button));

        /// <summary>
        /// A held DPad direction deflects the joystick fully that way.
        /// </summary>
        public static float GetAxis(HandRole role, ControllerAxis axis, bool usePrevState = false)
        {
            var state = usePrevState ? pressedBefore : Pressed;
            switch (axis)
            {
                // The trigger axis here is only 0 or 1, set by the Trigger button, where Vive
                // Input Utility gives the analog pull between them.
                case ControllerAxis.Trigger: return state.Contains((role, ControllerButton.Trigger)) ? 1f : 0f;
                case ControllerAxis.JoystickX:
                case ControllerAxis.PadX:
                    return (state.Contains((role, ControllerButton.DPadRight)) ? 1f : 0f) - (state.Contains((role, ControllerButton.DPadLeft)) ? 1f : 0f);
                case ControllerAxis.JoystickY:
                case ControllerAxis.PadY:
                    return (state.Contains((role, ControllerButton.DPadUp)) ? 1f : 0f) - (state.Contains((role, ControllerButton.DPadDown)) ? 1f : 0f);
                default: return 0f;
            }
        }

        /// <summary>
        /// Unlike Vive Input Utility, which reads button state from the tracked controllers, this
        /// stub changes Pressed only through these queued steps, and Updater runs one step per
        /// frame. With frames 3, the button is added on the first Update, stays through two empty
        /// steps and is removed on the fourth, so it reads as held for three frames; frames of 0 or
        /// 1 both hold it for one.
        /// </summary>
        internal static void Press(HandRole role, ControllerButton button, int frames)
        {
            Steps.Enqueue(() => Pressed.Add((role, button)));
            for (var i = 1; i < frames; i++) Steps.Enqueue(() => { });
            Steps.Enqueue(() => Pressed.Remove((role, button)));
        }

        internal static void Start()
        {
            if (UnityEngine.Object.FindObjectOfType<Updater>() != null) return;
            var go = new GameObject("ViveInput");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<Updater>();
        }

        /// <summary>
        /// Updates the button state once a frame, before other scripts read it, and calls the
        /// press listeners.
        /// </summary>
        [DefaultExecutionOrder(-32000)]
        private sealed class Updater : MonoBehaviour
        {
            private void Update()
            {
                pressedBefore = new HashSet<(HandRole, ControllerButton)>(Pressed);
                if (Steps.Count > 0) Steps.Dequeue()();
                foreach (var key in Pressed.Except(pressedBefore).ToList())
                    if (DownListeners.TryGetValue(key, out var list)) foreach (var a in list.ToArray()) a();
                foreach (var key in pressedBefore.Except(Pressed).ToList())
                    if (UpListeners.TryGetValue(key, out var list)) foreach (var a in list.ToArray()) a();
            }
        }
    }

    public static class ViveRole
    {
        public static class DefaultHandRoleHandler
        {
            private static readonly Dictionary<HandRole, uint> Mapped = new Dictionary<HandRole, uint>();

            public static event Action<HandRole, uint> MapRole;
            public static event Action<HandRole> UnMapRole;

            internal static void Map(HandRole role, uint deviceIndex)
            {
                Mapped[role] = deviceIndex;
                MapRole?.Invoke(role, deviceIndex);
            }

            internal static void UnMap(HandRole role)
            {
                if (Mapped.Remove(role)) UnMapRole?.Invoke(role);
            }
        }
    }

    public sealed class ViveRoleProperty
    {
        public HandRole Role { get; private set; }

        public static ViveRoleProperty New(HandRole role) => new ViveRoleProperty { Role = role };

        public void Set(ViveRoleProperty other) => Role = other.Role;
    }

    /// <summary>
    /// Casts along its forward axis: the nearest of the world-space UI it points at and the mesh
    /// colliders.
    /// </summary>
    public class ViveRaycaster : Pointer3D.Pointer3DRaycaster
    {
        public ViveRoleProperty viveRole = ViveRoleProperty.New(HandRole.RightHand);
    }
}

namespace HTC.UnityPlugin.Pointer3D
{
    public class Pointer3DRaycaster : MonoBehaviour
    {
        public float FarDistance = 20f;

        public RaycastResult FirstRaycastResult()
        {
            var ray = new Ray(transform.position, transform.forward);
            var best = default(RaycastResult);
            var bestDistance = FarDistance;
            if (Physics.Raycast(ray, out var hit, FarDistance))
            {
                bestDistance = hit.distance;
                best = new RaycastResult { gameObject = hit.collider.gameObject, distance = hit.distance, worldPosition = hit.point, worldNormal = hit.normal };
            }
            foreach (var graphic in Resources.FindObjectsOfTypeAll<Graphic>())
            {
                if (!graphic.isActiveAndEnabled || !graphic.raycastTarget || graphic.rectTransform == null) continue;
                var canvas = graphic.GetComponentInParent<Canvas>();
                if (canvas == null || canvas.renderMode != RenderMode.WorldSpace) continue;
                var rect = graphic.rectTransform;
                var normal = rect.forward;
                var denominator = Vector3.Dot(ray.direction, normal);
                if (Mathf.Abs(denominator) < 1E-06f) continue;
                var distance = Vector3.Dot(rect.position - ray.origin, normal) / denominator;
                if (distance < 0f || distance >= bestDistance) continue;
                var point = ray.GetPoint(distance);
                if (!rect.rect.Contains(rect.InverseTransformPoint(point))) continue;
                bestDistance = distance;
                best = new RaycastResult { gameObject = graphic.gameObject, distance = distance, worldPosition = point, worldNormal = -normal };
            }
            return best;
        }
    }
}
