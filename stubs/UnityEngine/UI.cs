// Stand-in for the Unity engine: UnityEngine.UI, UnityEngine.EventSystems and TMPro. Controls keep
// their state and raise their events when the typed commands (see Screen.cs) click, type or select
// on them; nothing is drawn and layout is not computed.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public Vector2 position => new Vector2(x, y);
        public Vector2 size => new Vector2(width, height);
        public Vector2 min => new Vector2(x, y);
        public Vector2 max => new Vector2(x + width, y + height);
        public bool Contains(Vector2 p) => p.x >= x && p.y >= y && p.x < x + width && p.y < y + height;
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color32(Color c) => new Color32(
            (byte)Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f), (byte)Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f),
            (byte)Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f), (byte)Mathf.RoundToInt(Mathf.Clamp01(c.a) * 255f));

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    /// <summary>
    /// Unity adds the parent's size, stretched between the anchors, to sizeDelta when it computes
    /// rect; with no anchors in this stub, rect's size is sizeDelta alone, as if both anchors sat
    /// at one point.
    /// </summary>
    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchoredPosition;
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        /// <summary>
        /// The rect in local space, from the size and the pivot.
        /// </summary>
        public Rect rect => new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Where the camera's ray through the screen point meets the rect's plane.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = rect.position;
            // With no camera, Unity casts from the screen point straight along the forward axis,
            // as for an overlay canvas, and can succeed; this stub gives up and reports the rect's
            // own position.
            if (cam == null) return false;
            var ray = cam.ScreenPointToRay(screenPoint);
            var normal = rect.forward;
            var denominator = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(denominator) < 1E-06f) return false;
            var distance = Vector3.Dot(rect.position - ray.origin, normal) / denominator;
            worldPoint = ray.GetPoint(distance);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            if (cam == null)
            {
                // Without a camera this stub only subtracts the rect's position and ignores its
                // rotation and scale, where Unity casts onto the rect's plane and transforms the
                // hit into local space.
                localPoint = screenPoint - (Vector2)rect.position;
                return true;
            }
            var hit = ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world);
            localPoint = rect.InverseTransformPoint(world);
            return hit;
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        /// <summary>
        /// Create takes no border here, so this stays zero and an Image's hasBorder is always false
        /// in this stub.
        /// </summary>
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            var r = sprite.rect;
            float w = sprite.texture.width, h = sprite.texture.height;
            return new Vector4(r.x / w, r.y / h, (r.x + r.width) / w, (r.y + r.height) / h);
        }

        public static Vector4 GetInnerUV(Sprite sprite)
        {
            var r = sprite.rect;
            var b = sprite.border;
            float w = sprite.texture.width, h = sprite.texture.height;
            return new Vector4((r.x + b.x) / w, (r.y + b.y) / h, (r.x + r.width - b.z) / w, (r.y + r.height - b.w) / h);
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        /// <summary>
        /// The old name is dropped here, unlike Unity, which keeps it in oldName and loads data
        /// saved under that name.
        /// </summary>
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        public bool isValid => gameObject != null;
    }

    public class BaseEventData
    {
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public GameObject pointerPress { get; set; }
    }

    /// <summary>
    /// Pointer events go to the nearest handler on the target or above it, as the engine's event
    /// system sends them.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static EventSystem current_;

        public static EventSystem current
        {
            get
            {
                // Unity gives null when no event system exists; this stub makes one on first use.
                if (current_ == null) current_ = new GameObject("EventSystem").AddComponent<EventSystem>();
                return current_;
            }
            set => current_ = value;
        }

        /// <summary>
        /// The object under the pointer while a pointer event is being given to it.
        /// </summary>
        internal GameObject PointerTarget { get; set; }

        /// <summary>
        /// After a click on an object the pointer stays over it, until the mouse moves.
        /// </summary>
        public bool IsPointerOverGameObject() => PointerTarget != null && PointerTarget.activeInHierarchy;

        public static bool Execute<T>(GameObject target, PointerEventData data, Action<T, PointerEventData> call) where T : class, IEventSystemHandler
        {
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handlers = new List<T>();
                foreach (var c in t.gameObject.GetComponents<T>())
                {
                    if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                    handlers.Add(c);
                }
                if (handlers.Count == 0) continue;
                foreach (var h in handlers) call(h, data);
                return true;
            }
            return false;
        }
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        private readonly List<(Vector3 position, Color32 color, Vector2 uv)> vertices = new List<(Vector3, Color32, Vector2)>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;
        public void Clear() { vertices.Clear(); indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => vertices.Add((position, color, uv0));
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
    }

    public abstract class Graphic : EventSystems.UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        /// <summary>
        /// Unity returns a shared default material when none is set; this stub makes and keeps a
        /// new material for each graphic.
        /// </summary>
        public virtual Material material { get => m_Material ?? (m_Material = new Material(Shader.Find("UI/Default"))); set => m_Material = value; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        public Rect GetPixelAdjustedRect() => rectTransform.rect;

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            vh.Clear();
            vh.AddVert(new Vector3(r.x, r.y), color, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.x, r.y + r.height), color, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.x + r.width, r.y + r.height), color, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.x + r.width, r.y), color, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillCenter = true;
        private Sprite overrideSpriteValue;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => overrideSpriteValue != null ? overrideSpriteValue : m_Sprite; set => overrideSpriteValue = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillCenter { get => m_FillCenter; set => m_FillCenter = value; }
        public bool hasBorder => overrideSprite != null && overrideSprite.border != Vector4.zero;
        /// <summary>
        /// A fixed reference of 100 stands in for the canvas's reference pixels per unit that Unity
        /// divides by.
        /// </summary>
        public float pixelsPerUnit => overrideSprite == null ? 1f : overrideSprite.pixelsPerUnit / 100f;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    /// <summary>
    /// Takes the pointer press and release itself, so they do not reach the objects above it.
    /// </summary>
    public class Selectable : EventSystems.UIBehaviour, EventSystems.IPointerDownHandler, EventSystems.IPointerUpHandler
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        public bool IsInteractable() => m_Interactable && IsActive();

        /// <summary>
        /// Both do nothing here; in Unity a press can select the object, and press and release
        /// switch its pressed visual state.
        /// </summary>
        public virtual void OnPointerDown(EventSystems.PointerEventData eventData) { }

        public virtual void OnPointerUp(EventSystems.PointerEventData eventData) { }
    }

    public class Button : Selectable, EventSystems.IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public void OnPointerClick(EventSystems.PointerEventData eventData)
        {
            if (eventData.button != EventSystems.PointerEventData.InputButton.Left || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, EventSystems.IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(EventSystems.PointerEventData eventData)
        {
            if (eventData.button != EventSystems.PointerEventData.InputButton.Left || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    /// <summary>
    /// This stub handles no scroll or drag events and never moves its content, unlike Unity's
    /// ScrollRect.
    /// </summary>
    public class ScrollRect : EventSystems.UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
    }

    /// <summary>
    /// These arrange nothing here; Unity's set the positions and sizes of their children.
    /// </summary>
    public abstract class LayoutGroup : EventSystems.UIBehaviour { }
    public class HorizontalLayoutGroup : LayoutGroup { }
    public class VerticalLayoutGroup : LayoutGroup { }
    public class GridLayoutGroup : LayoutGroup { }

    public class LayoutElement : EventSystems.UIBehaviour
    {
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;

        public float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// There is no layout to compute here.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                // Any number is kept here, even one outside the options, where TMP clamps it to
                // the option range and refreshes the caption.
                m_Value = value;
                m_OnValueChanged.Invoke(value);
            }
        }

    }
}

namespace Boo.Lang
{
    /// <summary>
    /// The list type of the Boo runtime the engine bundled.
    /// </summary>
    public class List<T> : System.Collections.Generic.List<T> { }
}
