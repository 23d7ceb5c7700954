// Stand-in for the Unity engine: input, physics raycasts and the screen, driven by typed commands.
// EngineLoop.Run reads one command a line between frames (show, click, rclick, type, select, key,
// mouse, drag, scroll, press, wait, quit); the keys and mouse they press are what Input reports.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();
        private static readonly bool[] Mouse = new bool[3];
        private static readonly bool[] MouseBefore = new bool[3];
        private static readonly Queue<Action> Steps = new Queue<Action>();
        private static Vector3 mouse = new Vector3(Screen.width / 2f, Screen.height / 2f);
        private static Vector2 scroll;

        public static Vector3 mousePosition => mouse;
        public static Vector2 mouseScrollDelta => scroll;

        /// <summary>
        /// Mouse buttons are kept apart from keys here, so GetKey(KeyCode.Mouse0) stays false
        /// during a click or drag, unlike Unity, where it follows mouse button 0.
        /// </summary>
        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Held.Contains(key) && !heldBefore.Contains(key);
        public static bool GetMouseButton(int button) => Mouse[button];
        public static bool GetMouseButtonDown(int button) => Mouse[button] && !MouseBefore[button];
        public static bool GetMouseButtonUp(int button) => !Mouse[button] && MouseBefore[button];

        /// <summary>
        /// True while pressed keys or buttons still have frames to go.
        /// </summary>
        public static bool Busy => Steps.Count > 0;

        internal static void BeginFrame()
        {
            heldBefore = new HashSet<KeyCode>(Held);
            Array.Copy(Mouse, MouseBefore, 3);
            scroll = Vector2.zero;
            if (Steps.Count > 0) Steps.Dequeue()();
        }

        internal static void MoveMouse(Vector2 position) => mouse = position;

        /// <summary>
        /// Holds the key for the given number of frames.
        /// </summary>
        internal static void HoldKey(KeyCode key, int frames)
        {
            Steps.Enqueue(() => Held.Add(key));
            for (var i = 1; i < frames; i++) Steps.Enqueue(() => { });
            Steps.Enqueue(() => Held.Remove(key));
        }

        /// <summary>
        /// Presses the button where the mouse is, moves it by the delta over some frames, and
        /// releases it; with no delta, a click.
        /// </summary>
        internal static void Drag(int button, Vector2 delta)
        {
            Steps.Enqueue(() => Mouse[button] = true);
            var frames = delta == Vector2.zero ? 0 : 10;
            for (var i = 0; i < frames; i++) Steps.Enqueue(() => mouse += (Vector3)(delta / frames));
            Steps.Enqueue(() => Mouse[button] = false);
        }

        internal static void Scroll(float dy) => Steps.Enqueue(() => scroll = new Vector2(0f, dy));
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// When false, rays pass through triangles seen from behind.
        /// </summary>
        public static bool queriesHitBackfaces { get; set; }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray, out _, maxDistance, layerMask);

        /// <summary>
        /// The nearest hit on the triangles of the active, enabled mesh colliders.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            var best = maxDistance;
            var found = false;
            // Only mesh colliders are tested here, so box, sphere, capsule and other colliders
            // that Unity's raycast would hit are never found.
            foreach (var collider in Resources.FindObjectsOfTypeAll<MeshCollider>())
            {
                if (!collider.enabled || !collider.gameObject.activeInHierarchy || collider.sharedMesh == null) continue;
                if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                var t = collider.transform;
                var vertices = collider.sharedMesh.VerticesNoCopy.Select(t.TransformPoint).ToArray();
                var triangles = collider.sharedMesh.TrianglesNoCopy;
                for (var i = 0; i + 2 < triangles.Length; i += 3)
                {
                    Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
                    var normal = Vector3.Cross(b - a, c - a);
                    if (!queriesHitBackfaces && Vector3.Dot(normal, ray.direction) >= 0f) continue;
                    if (!Intersect(ray, a, b, c, out var distance) || distance > best) continue;
                    best = distance;
                    found = true;
                    hitInfo = new RaycastHit
                    {
                        point = ray.GetPoint(distance), normal = normal.normalized, distance = distance,
                        triangleIndex = i / 3, collider = collider,
                    };
                }
            }
            return found;
        }

        private static bool Intersect(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float distance)
        {
            distance = 0f;
            var e1 = b - a;
            var e2 = c - a;
            var p = Vector3.Cross(ray.direction, e2);
            var det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1E-8f) return false;
            var inverse = 1f / det;
            var s = ray.origin - a;
            var u = Vector3.Dot(s, p) * inverse;
            if (u < 0f || u > 1f) return false;
            var q = Vector3.Cross(s, e1);
            var v = Vector3.Dot(ray.direction, q) * inverse;
            if (v < 0f || u + v > 1f) return false;
            distance = Vector3.Dot(e2, q) * inverse;
            return distance >= 0f;
        }
    }

    public static class Random
    {
        private static readonly System.Random Source = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => Source.Next(minInclusive, maxExclusive);
        /// <summary>
        /// NextDouble stays below 1, so maxInclusive itself is never returned here, unlike Unity,
        /// whose float Range can return its maximum.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)Source.NextDouble() * (maxInclusive - minInclusive);
        /// <summary>
        /// This also stays below 1 here, where Unity's value can be exactly 1.
        /// </summary>
        public static float value => (float)Source.NextDouble();
    }

    /// <summary>
    /// Immediate-mode GUI draws nothing here; a toggle keeps its value.
    /// </summary>
    public static class GUI
    {
        public static bool Toggle(Rect position, bool value, string text) => value;
        public static void Label(Rect position, string text) { }
    }

    public static class GUILayout
    {
        public static void Label(string text) { }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, value);
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }
        public int order { get; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        /// <summary>
        /// The item name is dropped here, unlike Unity, which keeps it in menuItem.
        /// </summary>
        public ContextMenu(string itemName) { }
    }

    /// <summary>
    /// The typed commands a user gives the running program, one a line.
    /// </summary>
    public static class TypedCommands
    {
        private static readonly Dictionary<string, Action<string[]>> Extra = new Dictionary<string, Action<string[]>>();
        private static float waitUntil;

        /// <summary>
        /// Lets a device stand-in add a command, such as a headset's controller buttons.
        /// </summary>
        public static void Register(string verb, Action<string[]> handler) => Extra[verb] = handler;

        /// <summary>
        /// True while a command still needs frames: held keys, a drag, a wait.
        /// </summary>
        public static bool Busy => Input.Busy || Time.realtimeSinceStartup < waitUntil;

        public static void Execute(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            try
            {
                Run(words);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidOperationException)
            {
                Console.Out.WriteLine($"! {line}: {e.Message}");
            }
        }

        private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        private static void Run(string[] w)
        {
            switch (w[0])
            {
                case "show":
                    Console.Out.Write(Show());
                    break;
                case "click":
                case "rclick":
                    Click(Find(string.Join(" ", w[1..]), typeof(IPointerClickHandler), typeof(IPointerDownHandler)),
                        w[0] == "click" ? PointerEventData.InputButton.Left : PointerEventData.InputButton.Right);
                    break;
                case "type":
                {
                    var field = Find(w[1], typeof(TMPro.TMP_InputField)).GetComponent<TMPro.TMP_InputField>();
                    field.text = w.Length > 2 ? w[2] : "";
                    field.onEndEdit.Invoke(field.text);
                    break;
                }
                case "select":
                {
                    var parts = w[1..].SelectMany(p => p.Split(' ')).ToArray();
                    Find(parts[0], typeof(TMPro.TMP_Dropdown)).GetComponent<TMPro.TMP_Dropdown>().value = int.Parse(parts[1], CultureInfo.InvariantCulture);
                    break;
                }
                case "key":
                {
                    var parts = w[1..].SelectMany(p => p.Split(' ')).ToArray();
                    Input.HoldKey(Enum.Parse<KeyCode>(parts[0], true), parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 1);
                    break;
                }
                case "mouse":
                {
                    var parts = w[1..].SelectMany(p => p.Split(' ')).ToArray();
                    EventSystem.current.PointerTarget = null;
                    Input.MoveMouse(new Vector2(Number(parts[0]), Number(parts[1])));
                    break;
                }
                case "drag":
                {
                    EventSystem.current.PointerTarget = null;
                    var parts = w[1..].SelectMany(p => p.Split(' ')).ToArray();
                    Input.Drag(parts[0] == "right" ? 1 : parts[0] == "left" ? 0 : throw new ArgumentException("left or right"),
                        new Vector2(Number(parts[1]), Number(parts[2])));
                    break;
                }
                case "scroll":
                    Input.Scroll(Number(w[1]));
                    break;
                case "wait":
                    waitUntil = Time.realtimeSinceStartup + Number(w[1]);
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    if (!Extra.TryGetValue(w[0], out var handler)) throw new ArgumentException("unknown command");
                    handler(w[1..].SelectMany(p => p.Split(' ')).ToArray());
                    break;
            }
        }

        private static IEnumerable<GameObject> Walk()
        {
            foreach (var root in GameObject.All.Where(g => g.transform.parent == null && g.activeInHierarchy).ToArray())
            {
                foreach (var g in root.SelfAndDescendants(false)) yield return g;
            }
        }

        public static string PathOf(GameObject g)
        {
            var parts = new List<string>();
            for (var t = g.transform; t != null; t = t.parent) parts.Insert(0, t.name);
            return string.Join("/", parts);
        }

        /// <summary>
        /// The active object whose path ends with the name, preferring one that has a component of
        /// the given kinds.
        /// </summary>
        public static GameObject Find(string name, params Type[] kinds)
        {
            bool Has(GameObject g) => kinds.Any(k => g.GetComponent(k) != null);
            var matches = Walk().Where(g => { var p = PathOf(g); return p == name || p.EndsWith("/" + name); }).ToList();
            var match = matches.FirstOrDefault(Has) ?? matches.FirstOrDefault();
            if (match != null) return match;
            // Failing a name, the object that shows that text, or the nearest one above it that
            // takes the pointer.
            foreach (var g in Walk().Where(g => g.GetComponent<TMPro.TMP_Text>()?.text == name || g.GetComponent<UI.Text>()?.text == name))
            {
                for (var t = g.transform; t != null; t = t.parent)
                    if (Has(t.gameObject)) return t.gameObject;
            }
            throw new ArgumentException($"no active object named {name}");
        }

        /// <summary>
        /// Gives the object a pointer press, release and click where the mouse is.
        /// </summary>
        public static void Click(GameObject target, PointerEventData.InputButton button)
        {
            var system = EventSystem.current;
            var hit = new RaycastResult { gameObject = target, worldPosition = target.transform.position, worldNormal = -target.transform.forward, screenPosition = Input.mousePosition };
            var data = new PointerEventData
            {
                button = button, position = Input.mousePosition, pressPosition = Input.mousePosition,
                pointerPressRaycast = hit, pointerCurrentRaycast = hit, pointerPress = target,
            };
            system.PointerTarget = target;
            EventSystem.Execute<IPointerDownHandler>(target, data, (h, d) => h.OnPointerDown(d));
            EventSystem.Execute<IPointerUpHandler>(target, data, (h, d) => h.OnPointerUp(d));
            EventSystem.Execute<IPointerClickHandler>(target, data, (h, d) => h.OnPointerClick(d));
            // The mouse button goes down and up as well, over the clicked object.
            Input.Drag((int)button, Vector2.zero);
        }

        private static bool Visible(Component c) =>
            (!(c is Behaviour b) || b.isActiveAndEnabled) &&
            c.GetComponentsInParent<CanvasGroup>().All(g => g.alpha > 0f);

        /// <summary>
        /// Every active, visible text, button, toggle, input field and dropdown, with its path.
        /// </summary>
        public static string Show()
        {
            var text = new StringBuilder();
            foreach (var g in Walk())
            {
                var path = PathOf(g);
                foreach (var c in g.GetComponents<Component>().Where(Visible))
                {
                    switch (c)
                    {
                        case TMPro.TMP_Text t when t.text.Length > 0: text.AppendLine($"text     {path}: {t.text}"); break;
                        case UI.Text t when t.text.Length > 0: text.AppendLine($"text     {path}: {t.text}"); break;
                        case UI.Button b: text.AppendLine($"button   {path}{(b.interactable ? "" : " (disabled)")}"); break;
                        case UI.Toggle t: text.AppendLine($"toggle   {path}: {(t.isOn ? "on" : "off")}{(t.interactable ? "" : " (disabled)")}"); break;
                        case TMPro.TMP_InputField f: text.AppendLine($"input    {path}: {f.text}{(f.interactable ? "" : " (disabled)")}"); break;
                        case TMPro.TMP_Dropdown d: text.AppendLine($"dropdown {path}: {(d.value < d.options.Count ? d.options[d.value].text : "")}"); break;
                    }
                }
            }
            return text.ToString();
        }
    }

    public static partial class EngineLoop
    {
        /// <summary>
        /// Runs frames until quit, reading a typed command between frames whenever the last one is
        /// done. The end of the input quits.
        /// </summary>
        public static void Run(TextReader input)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();
            while (!EngineLoop.QuitRequested)
            {
                if (!TypedCommands.Busy)
                {
                    if (lines.TryTake(out var line))
                    {
                        TypedCommands.Execute(line);
                    }
                    else if (lines.IsCompleted)
                    {
                        Application.Quit();
                        break;
                    }
                }
                EngineLoop.Frame();
            }
        }
    }
}
