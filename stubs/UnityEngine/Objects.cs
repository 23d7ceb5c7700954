// Stand-in for the Unity engine: the object model. GameObjects hold components, Transforms form
// the hierarchy with local and world pose, MonoBehaviours get the life-cycle calls from the frame
// loop (EngineLoop), and Instantiate clones a hierarchy copying serialized fields the way the
// engine serializes them, with references inside the clone remapped to the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum Space { World, Self }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8f) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { Types = new[] { type }; }
        public RequireComponent(Type type, Type type2) { Types = new[] { type, type2 }; }
        internal Type[] Types { get; }
    }

    /// <summary>
    /// AddComponent never checks this attribute in this stub, so a second component of the type is
    /// added; Unity refuses to add it and logs an error.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    public class Object
    {
        private static int nextInstanceId = 1;
        private readonly int instanceId = nextInstanceId++;
        private string objectName = "";

        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(b, null)) return !Alive(a);
            if (ReferenceEquals(a, null)) return !Alive(b);
            return false;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => Alive(o);

        public override bool Equals(object other) =>
            other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>
        /// Destroys at the end of the frame, or after the given delay in seconds.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!Alive(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// The allowDestroyingAssets argument is ignored and assets are destroyed like scene
        /// objects, unlike Unity, which refuses to destroy an asset and logs an error unless the
        /// argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (!Alive(obj)) return;
            obj.DestroyNow();
        }

        /// <summary>
        /// Empty in this stub, so the object is not marked to survive a scene load; Unity moves it
        /// to a separate scene that is kept when other scenes load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in GameObject.All.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components)
                {
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
                }
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = Instantiate(original, parent, false);
            var t = clone is GameObject g ? g.transform : ((Component)(Object)clone).transform;
            t.position = position;
            t.rotation = rotation;
            return clone;
        }

        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is GameObject go)
            {
                return Cloner.CloneHierarchy(go, parent, worldPositionStays);
            }
            if (original is Component c)
            {
                var cloneGo = Cloner.CloneHierarchy(c.gameObject, parent, worldPositionStays);
                var index = c.gameObject.components.IndexOf(c);
                return cloneGo.components[index];
            }
            return original.CloneAsset();
        }

        /// <summary>
        /// Assets (materials, textures, meshes, scriptable objects) are copied field by field.
        /// </summary>
        internal virtual Object CloneAsset()
        {
            var copy = (Object)Activator.CreateInstance(GetType(), true);
            Cloner.CopySerializedFields(this, copy, null);
            copy.name = name + "(Clone)";
            return copy;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Unloads nothing and hands back an operation that is already done, unlike Unity, which
        /// frees assets that nothing references and finishes the operation later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        /// <summary>
        /// Every live GameObject, or every component of the type, active or not.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            GameObject.All.ToArray().SelectMany(g => g.components.Cast<Object>().Prepend(g)).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        private bool activeSelfValue = true;
        private Transform transformValue;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transformValue = (Transform)Activator.CreateInstance(transformType, true);
            transformValue.Attach(this);
            this.components.Add(transformValue);
            All.Add(this);
            foreach (var type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        internal GameObject(bool bare)
        {
            All.Add(this);
        }

        internal void SetTransform(Transform t)
        {
            transformValue = t;
            components.Insert(0, t);
        }

        public Transform transform => transformValue;
        public GameObject gameObject => this;
        /// <summary>
        /// Any number is accepted in this stub; Unity takes only layers 0 to 31 and logs an error
        /// for others.
        /// </summary>
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Always the active scene in this stub, unlike Unity, which gives the scene the GameObject
        /// actually belongs to.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy =>
            !destroyed && activeSelfValue && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// A plain string comparison in this stub; Unity logs an error when the tag is not defined
        /// in the project.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        internal void SetActiveSelfQuietly(bool value) => activeSelfValue = value;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            RefreshActivation();
        }

        /// <summary>
        /// Brings every component of the subtree in line with its active state: Awake on first
        /// activation, OnEnable and OnDisable on changes.
        /// </summary>
        internal void RefreshActivation()
        {
            foreach (var c in components.ToArray())
            {
                if (c is Behaviour b) b.RefreshState();
            }
            foreach (var child in transformValue.Children.ToArray())
            {
                child.gameObject.RefreshActivation();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transformValue)) return transformValue;
                var replacement = (Transform)Activator.CreateInstance(type, true);
                transformValue.ReplaceWith(replacement);
                components[components.IndexOf(transformValue)] = replacement;
                transformValue = replacement;
                return replacement;
            }
            foreach (RequireComponent requirement in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var required in requirement.Types)
                {
                    if (GetComponent(required) == null) AddComponent(required);
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            components.Add(component);
            component.OnAdded();
            if (component is Behaviour behaviour) behaviour.RefreshState();
            return component;
        }

        internal void AddClonedComponent(Component component)
        {
            component.Attach(this);
            components.Add(component);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(components.OfType<T>());
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            SelfAndDescendants(includeInactive).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            SelfAndDescendants(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transformValue; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (var t = transformValue; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.components.OfType<T>());
            }
            return found.ToArray();
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transformValue.Children.ToArray())
            {
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
            }
        }

        /// <summary>
        /// When no component has the method, nothing happens in this stub, unlike Unity, which by
        /// default logs an error that the message had no receiver.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in components.ToArray())
            {
                var m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null) continue;
                m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
            }
        }

        /// <summary>
        /// Matches the whole name only, so a '/' in the argument is never treated as a path, unlike
        /// Unity, where GameObject.Find follows a path such as "Parent/Child".
        /// </summary>
        public static GameObject Find(string name) =>
            All.FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = Mesh.CreatePrimitiveMesh(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            // Every primitive except the cube gets a MeshCollider in this stub, unlike Unity,
            // which gives spheres a SphereCollider and capsules and cylinders a CapsuleCollider,
            // and keeps MeshCollider for planes and quads.
            if (type == PrimitiveType.Cube)
            {
                go.AddComponent<BoxCollider>();
            }
            else
            {
                go.AddComponent<MeshCollider>();
            }
            return go;
        }

        private bool destroying;

        internal override void DestroyNow()
        {
            if (destroyed || destroying) return;
            destroying = true;
            foreach (var child in transformValue.Children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            foreach (var c in components.ToArray().Reverse())
            {
                if (!(c is Transform)) c.DestroyNow();
            }
            transformValue.destroyed = true;
            transformValue.DetachFromParent();
            destroyed = true;
            All.Remove(this);
        }
    }

    public class Component : Object
    {
        private GameObject owner;

        internal void Attach(GameObject go) => owner = go;

        /// <summary>
        /// Called once when the component is added to a GameObject, before Awake.
        /// </summary>
        internal virtual void OnAdded() { }

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;

        public override string name
        {
            get => owner == null ? base.name : owner.name;
            set { if (owner == null) base.name = value; else owner.name = value; }
        }

        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string t) => owner.CompareTag(t);

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => owner.GetComponents(results);
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => owner.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => owner.SendMessage(methodName, value);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform && !owner.destroyed)
            {
                // A Transform goes only with its GameObject.
                owner.DestroyNow();
                return;
            }
            OnRemoved();
            destroyed = true;
            owner?.components.Remove(this);
        }

        internal virtual void OnRemoved() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        private bool awoken;
        private bool isOn;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                RefreshState();
            }
        }

        public bool isActiveAndEnabled => isOn;

        internal bool IsAwoken => awoken;

        internal void RefreshState()
        {
            if (destroyed || gameObject == null) return;
            var active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                OnAwake();
            }
            var shouldBeOn = active && m_Enabled && !destroyed;
            if (shouldBeOn && !isOn)
            {
                isOn = true;
                OnTurnedOn();
            }
            else if (!shouldBeOn && isOn)
            {
                isOn = false;
                OnTurnedOff();
            }
        }

        internal virtual void OnAwake() { }
        internal virtual void OnTurnedOn() { }
        internal virtual void OnTurnedOff() { }
        internal virtual void OnDestroyed() { }

        internal override void OnRemoved()
        {
            if (isOn)
            {
                isOn = false;
                OnTurnedOff();
            }
            if (awoken) OnDestroyed();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private sealed class Messages
        {
            public MethodInfo Awake, OnEnable, OnDisable, Start, Update, LateUpdate, FixedUpdate, OnDestroy, OnApplicationQuit;
        }

        private static readonly Dictionary<Type, Messages> MessagesByType = new Dictionary<Type, Messages>();

        private Messages messages;
        private bool started;

        private Messages Msgs
        {
            get
            {
                if (messages != null) return messages;
                var type = GetType();
                if (!MessagesByType.TryGetValue(type, out messages))
                {
                    messages = new Messages
                    {
                        Awake = Lookup(type, "Awake"),
                        OnEnable = Lookup(type, "OnEnable"),
                        OnDisable = Lookup(type, "OnDisable"),
                        Start = Lookup(type, "Start"),
                        Update = Lookup(type, "Update"),
                        LateUpdate = Lookup(type, "LateUpdate"),
                        FixedUpdate = Lookup(type, "FixedUpdate"),
                        OnDestroy = Lookup(type, "OnDestroy"),
                        OnApplicationQuit = Lookup(type, "OnApplicationQuit"),
                    };
                    MessagesByType[type] = messages;
                }
                return messages;
            }
        }

        private static MethodInfo Lookup(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        private void Call(MethodInfo method)
        {
            if (method == null) return;
            try
            {
                var result = method.Invoke(this, null);
                if (result is IEnumerator routine) StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal override void OnAdded() => EngineLoop.Register(this);

        internal override void OnAwake() => Call(Msgs.Awake);

        internal override void OnTurnedOn() => Call(Msgs.OnEnable);

        internal override void OnTurnedOff()
        {
            Call(Msgs.OnDisable);
            if (!gameObject.activeInHierarchy || destroyed) StopAllCoroutines();
        }

        internal override void OnDestroyed()
        {
            StopAllCoroutines();
            Call(Msgs.OnDestroy);
        }

        internal override void OnRemoved()
        {
            base.OnRemoved();
            EngineLoop.Unregister(this);
        }

        internal void RunStart()
        {
            if (started || !isActiveAndEnabled) return;
            started = true;
            Call(Msgs.Start);
        }

        internal void RunUpdate() { if (isActiveAndEnabled && started) Call(Msgs.Update); }
        internal void RunLateUpdate() { if (isActiveAndEnabled && started) Call(Msgs.LateUpdate); }
        internal void RunFixedUpdate() { if (isActiveAndEnabled && started) Call(Msgs.FixedUpdate); }

        internal void RunApplicationQuit() => Call(Msgs.OnApplicationQuit);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) EngineLoop.StopCoroutine(routine);
        }

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutine(this, routine);

        public void StopAllCoroutines() => EngineLoop.StopAllCoroutines(this);

        public void Invoke(string methodName, float time)
        {
            var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            StartCoroutine(InvokeLater(m, time));
        }

        private IEnumerator InvokeLater(MethodInfo method, float time)
        {
            yield return new WaitForSeconds(time);
            Call(method);
        }

    }

    public class Transform : Component, IEnumerable
    {
        private Vector3 localPositionValue;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;
        private Transform parentValue;
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent
        {
            get => parentValue;
            set => SetParent(value, true);
        }

        public Transform root => parentValue == null ? this : parentValue.root;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
        public bool hasChanged { get; set; }

        public Vector3 localPosition { get => localPositionValue; set { localPositionValue = value; hasChanged = true; } }
        public Quaternion localRotation { get => localRotationValue; set { localRotationValue = value.normalized; hasChanged = true; } }
        public Vector3 localScale { get => localScaleValue; set { localScaleValue = value; hasChanged = true; } }

        public Vector3 lossyScale => parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue);

        public Vector3 position
        {
            get => parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Divide(local.x, s.x), Divide(local.y, s.y), Divide(local.z, s.z));

            static float Divide(float a, float b) => b == 0f ? 0f : a / b;
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotationValue * q;
            else rotation = q * rotation;
        }

        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRotationValue * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var direction = worldPosition - position;
            if (direction.sqrMagnitude > 1E-12f) rotation = Quaternion.LookRotation(direction, worldUp);
        }

        public void LookAt(Transform target) => LookAt(target.position);

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (ReferenceEquals(newParent, parentValue)) return;
            for (var t = newParent; t != null; t = t.parentValue)
            {
                if (ReferenceEquals(t, this)) throw new InvalidOperationException("A transform cannot be parented under itself.");
            }
            var worldPos = position;
            var worldRot = rotation;
            var worldScale = lossyScale;
            parentValue?.Children.Remove(this);
            parentValue = newParent;
            newParent?.Children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                var parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(
                    parentScale.x == 0f ? 0f : worldScale.x / parentScale.x,
                    parentScale.y == 0f ? 0f : worldScale.y / parentScale.y,
                    parentScale.z == 0f ? 0f : worldScale.z / parentScale.z);
            }
            OnParentChanged();
            gameObject.RefreshActivation();
        }

        internal virtual void OnParentChanged() { }

        internal void DetachFromParent()
        {
            parentValue?.Children.Remove(this);
            parentValue = null;
        }

        internal void ReplaceWith(Transform replacement)
        {
            replacement.Attach(gameObject);
            replacement.localPositionValue = localPositionValue;
            replacement.localRotationValue = localRotationValue;
            replacement.localScaleValue = localScaleValue;
            replacement.parentValue = parentValue;
            if (parentValue != null) parentValue.Children[parentValue.Children.IndexOf(this)] = replacement;
            foreach (var child in Children)
            {
                child.parentValue = replacement;
                replacement.Children.Add(child);
            }
            Children.Clear();
            destroyed = true;
        }

        internal void CopyPoseFrom(Transform other)
        {
            localPositionValue = other.localPositionValue;
            localRotationValue = other.localRotationValue;
            localScaleValue = other.localScaleValue;
        }

        internal void AppendChild(Transform child)
        {
            child.parentValue = this;
            Children.Add(child);
        }

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.Children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        /// <summary>
        /// A root transform always reports index 0 here, and SetSiblingIndex below does nothing for
        /// one, unlike Unity, where roots are ordered among the scene's root objects and can be
        /// moved in that order.
        /// </summary>
        public int GetSiblingIndex() => parentValue == null ? 0 : parentValue.Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentValue == null) return;
            var siblings = parentValue.Children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public bool IsChildOf(Transform other)
        {
            for (var t = this; t != null; t = t.parentValue)
            {
                if (ReferenceEquals(t, other)) return true;
            }
            return false;
        }

        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
    }

    /// <summary>
    /// Instantiate's work: a copy of the hierarchy with each component's serialized fields (public
    /// or [SerializeField], not [NonSerialized], of a type Unity serializes) copied; references into
    /// the copied hierarchy point at the copy. Fields that are not serialized keep the values the
    /// constructor gives them.
    /// </summary>
    internal static class Cloner
    {
        public static GameObject CloneHierarchy(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var root = CloneObject(original, map, pairs);
            root.name = original.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                CopySerializedFields(from, to, map);
            }
            if (parent != null)
            {
                if (worldPositionStays)
                {
                    var pos = original.transform.position;
                    var rot = original.transform.rotation;
                    root.transform.AttachQuietly(parent);
                    root.transform.position = pos;
                    root.transform.rotation = rot;
                }
                else
                {
                    root.transform.AttachQuietly(parent);
                }
            }
            foreach (var (_, to) in pairs)
            {
                to.OnAdded();
            }
            root.RefreshActivation();
            return root;
        }

        private static GameObject CloneObject(GameObject original, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var clone = new GameObject(true)
            {
                name = original.name,
                layer = original.layer,
                tag = original.tag,
            };
            clone.SetActiveSelfQuietly(original.activeSelf);
            map[original] = clone;
            var t = (Transform)Activator.CreateInstance(original.transform.GetType(), true);
            t.Attach(clone);
            clone.SetTransform(t);
            t.CopyPoseFrom(original.transform);
            map[original.transform] = t;
            pairs.Add((original.transform, t));
            foreach (var c in original.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.AddClonedComponent(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in original.transform.Children)
            {
                var childClone = CloneObject(child.gameObject, map, pairs);
                t.AppendChild(childClone.transform);
            }
            return clone;
        }

        private static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized &&
            (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) &&
            f.GetCustomAttribute<System.Runtime.CompilerServices.CompilerGeneratedAttribute>() == null;

        public static void CopySerializedFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    var value = f.GetValue(from);
                    // A reference Unity cannot serialize is not copied: the clone keeps its own.
                    if (value != null && !IsSerializable(value)) continue;
                    f.SetValue(to, CopyValue(value, f.FieldType, map));
                }
            }
        }

        private static bool IsSerializable(object value) =>
            value.GetType().IsValueType || value is Object || value is string || value is Array ||
            (value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) ||
            (value.GetType().IsSerializable && !(value is Delegate));

        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                {
                    var elementType = array.GetType().GetElementType();
                    var copy = Array.CreateInstance(elementType, array.Length);
                    for (var i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), elementType, map), i);
                    return copy;
                }
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                var elementType = type.GetGenericArguments()[0];
                foreach (var item in (IList)value) list.Add(CopyValue(item, elementType, map));
                return list;
            }
            if (type.IsSerializable && !(value is Delegate))
            {
                var copy = Activator.CreateInstance(type, true);
                CopySerializedFields(value, copy, map);
                return copy;
            }
            return value;
        }

        private static void AttachQuietly(this Transform child, Transform parent) => parent.AppendChild(child);
    }
}
