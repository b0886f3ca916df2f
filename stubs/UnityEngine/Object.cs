// Stand-in for the Unity engine's object model: only what the plug-in, the game's stand-in and the
// host call. Objects, GameObjects, components and their hierarchy, the messages sent by name,
// Instantiate's copy and the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        private static int _nextId;
        internal static readonly List<Object> Live = new();

        [NonSerialized] private readonly int _id = ++_nextId;
        [NonSerialized] internal bool destroyed;
        private string _name;
        public HideFlags hideFlags;

        public virtual string name { get => _name; set => _name = value; }

        public Object() { Live.Add(this); }

        public int GetInstanceID() => _id;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = GameObject.CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent);
            copy.SendAwakeTree();
            return (T)map[original];
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null) Engine.PendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else if (obj != null) { obj.destroyed = true; Live.Remove(obj); }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.kept = true;
        }

        public override string ToString() => name;
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object, while Unity also sends Awake and OnEnable to a new
        /// ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new();
        [NonSerialized] internal bool kept;
        private bool _activeSelf = true;
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t.gameObject = this;
            components.Add(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Turning an object off sends no OnDisable here, unlike Unity; messages go out only when
        /// the object changes from inactive to active in the hierarchy.
        /// </summary>
        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            if (!wasActive && activeInHierarchy) SendAwakeTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy && c is MonoBehaviour mb) Engine.Wake(mb);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        internal void RemoveComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb && mb.awoken) Engine.Send(mb, "OnDestroy");
            c.destroyed = true;
            components.Remove(c);
            Live.Remove(c);
        }

        /// <summary>
        /// Behaviours being destroyed get OnDestroy but never OnDisable, which Unity sends first to
        /// those that were enabled.
        /// </summary>
        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.awoken) Engine.Send(mb, "OnDestroy");
                c.destroyed = true;
                Live.Remove(c);
            }
            transform.SetParent(null);
            destroyed = true;
            Live.Remove(this);
        }

        /// <summary>Awake (once) and OnEnable for every behaviour now active in this hierarchy.</summary>
        internal void SendAwakeTree()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Engine.Wake(mb);
            foreach (Transform child in transform.children.ToArray()) child.gameObject.SendAwakeTree();
        }

        /// <summary>
        /// Copies the hierarchy: each component's fields are copied, references into the copied
        /// hierarchy point at the copies, and a UnityEvent loses its run-time listeners.
        /// </summary>
        internal static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = Build(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            return copy;
        }

        private static GameObject Build(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { _activeSelf = source._activeSelf, layer = source.layer, hideFlags = source.hideFlags };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
                Build(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields are copied too, unless they are NonSerialized or readonly,
                    // while Unity's Instantiate copies only the fields it serializes, such as
                    // public ones or those marked SerializeField.
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Events.UnityEvent: return new Events.UnityEvent();
                case Delegate: return null;
                case Array a:
                    var copy = (Array)a.Clone();
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                    return copy;
                // Lists and other objects that are not Unity objects are shared by the original
                // and the copy, while Unity copies serializable ones by value.
                default: return value;
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectField;

        public GameObject gameObject { get => gameObjectField; internal set => gameObjectField = value; }
        public override string name { get => gameObjectField.name; set => gameObjectField.name = value; }
        public Transform transform => gameObjectField.transform;
        public T GetComponent<T>() => gameObjectField.GetComponent<T>();
        public T[] GetComponents<T>() => gameObjectField.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectField.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectField.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this only stops Update and LateUpdate here, while Unity also sends OnDisable or
        /// OnEnable when the value changes.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal readonly List<Transform> children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentField; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// The local position is kept, so the world position moves with the new parent, while
        /// Unity's SetParent keeps the world position by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parentField?.children.Remove(this);
            parentField = newParent;
            newParent?.children.Add(this);
        }

        public Vector3 position
        {
            // Only offsets add up here; a parent's rotation and scale do not move the child, as
            // they do in Unity.
            get => parentField == null ? localPosition : parentField.position + localPosition;
            set => localPosition = parentField == null ? value : value - parentField.position;
        }

        public Quaternion rotation
        {
            get => parentField == null ? localRotation : Quaternion.Euler(0f, 0f, parentField.rotation.eulerAngles.z + localRotation.eulerAngles.z);
            set => localRotation = parentField == null ? value : Quaternion.Euler(0f, 0f, value.eulerAngles.z - parentField.rotation.eulerAngles.z);
        }

        public Vector3 lossyScale => parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }
    }

    public class RectTransform : Transform
    {
        public Rect rect;
        public Vector2 anchoredPosition;
    }

    /// <summary>The stand-in's own frame loop: the one call that runs a frame.</summary>
    public static class Engine
    {
        internal static readonly List<Object> PendingDestroy = new();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new();

        /// <summary>The game's simulation tick, run between Update and LateUpdate.</summary>
        public static event Action Simulation;

        /// <summary>Update on every active behaviour, the simulation, LateUpdate, then pending Destroys.</summary>
        public static void RunFrame()
        {
            // This loop never sends Start or FixedUpdate, while Unity calls Start before a
            // behaviour's first Update and calls FixedUpdate on its physics steps.
            Time.time += Time.deltaTime;
            Broadcast("Update");
            Simulation?.Invoke();
            Broadcast("LateUpdate");
            while (PendingDestroy.Count > 0)
            {
                Object o = PendingDestroy[0];
                PendingDestroy.RemoveAt(0);
                if (!o.destroyed) Object.DestroyImmediate(o);
            }
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in Object.Live.OfType<MonoBehaviour>().ToArray())
                if (!mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, message);
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            // OnEnable is sent even to a behaviour whose enabled is false, while Unity sends it
            // only to enabled behaviours.
            if (!mb.destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        /// <summary>Calls the named message on the behaviour, as Unity does, when it has one.</summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            Type type = mb.GetType();
            if (!Methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Methods[(type, message)] = method;
            }
            try { method?.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().Where(o => !o.destroyed).ToArray();
    }

    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly one sixtieth of a second, while Unity measures each frame's
        /// real length.
        /// </summary>
        public static float deltaTime = 1f / 60f;
        public static float time;
    }

    public static class Debug
    {
        /// <summary>Every line written to the log, as it is written.</summary>
        public static event Action<string> Logged;

        public static void Log(object message)
        {
            string line = message?.ToString();
            Console.WriteLine(line);
            Logged?.Invoke(line);
        }

        public static void LogException(Exception e) => Log("[Exception] " + e);
    }
}
