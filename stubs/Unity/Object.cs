// Stand-in for the Unity engine (UnityEngine): Object, Component, Behaviour, MonoBehaviour, ScriptableObject,
// GameObject and the attributes the code uses. Not the real engine; just enough for the plug-in to run.
// Destroyed objects compare equal to null; Destroy acts at once; messages (Awake, OnEnable, Start, Update,
// OnDisable, OnDestroy) are found by name on the component's class hierarchy, any visibility.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // Marks the stand-in's own bookkeeping fields, which Instantiate never copies.
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class NoCopyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Only the one-type constructor exists here, so each attribute names a single type; Unity
        /// also has constructors that take two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class Object
    {
        private static int s_NextId;
        internal static readonly Dictionary<int, Object> s_Live = new Dictionary<int, Object>();

        [NoCopy] private int m_InstanceID;
        [NoCopy] internal bool m_Destroyed, m_Dying;
        [NoCopy] internal string m_Name = "";

        public Object()
        {
            m_InstanceID = ++s_NextId;
            s_Live[m_InstanceID] = this;
        }

        public string name
        {
            get => this is Component c && c.m_GameObject is not null ? c.m_GameObject.m_Name : m_Name;
            set
            {
                if (this is Component c && c.m_GameObject is not null) c.m_GameObject.m_Name = value ?? "";
                else m_Name = value ?? "";
            }
        }

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other)
        {
            if (other is not null && other is not Object) return false;
            return Same(this, other as Object);
        }

        public override string ToString() => m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";

        private static bool Same(Object a, Object b)
        {
            bool aNull = a is null || a.m_Destroyed, bNull = b is null || b.m_Destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y) => Same(x, y);
        public static bool operator !=(Object x, Object y) => !Same(x, y);
        public static implicit operator bool(Object exists) => exists is not null && !exists.m_Destroyed;

        // Destroy acts at once in this stand-in (the real engine waits for the end of the frame).
        public static void Destroy(Object obj) => Lifecycle.Destroy(obj);
        public static void DestroyImmediate(Object obj) => Lifecycle.Destroy(obj);
        /// <summary>
        /// Empty body: this stub keeps nothing across scene loads, whereas Unity keeps the target
        /// alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Cloner.Clone(original, parent, instantiateInWorldSpace, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Cloner.Clone(original, null, true, true, position, rotation);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        // Live objects of type T on active objects (components of inactive objects are left out), in creation order.
        public static T[] FindObjectsOfType<T>() where T : Object =>
            LiveObjects().OfType<T>().Where(o => o is Component c ? c.gameObject.activeInHierarchy
                : o is not GameObject g || g.activeInHierarchy).ToArray();

        internal static IEnumerable<Object> LiveObjects() => s_Live.Keys.OrderBy(k => k).Select(k => s_Live[k]).ToList();

        internal void MarkDestroyed()
        {
            m_Destroyed = true;
            s_Live.Remove(m_InstanceID);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            // Only Awake is sent to the new instance here; Unity also sends OnEnable to a newly
            // created ScriptableObject.
            Lifecycle.Call(so, "Awake");
            return so;
        }
    }

    public class Component : Object
    {
        [NoCopy] internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb) Lifecycle.RefreshEnabled(mb);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NoCopy] internal bool m_Awoken, m_Started, m_EnabledCalled;

        public MonoBehaviour() { Lifecycle.s_Behaviours.Add(this); }
    }

    public sealed class GameObject : Object
    {
        [NoCopy] internal readonly List<Component> m_Components = new List<Component>();
        [NoCopy] private bool m_ActiveSelf = true;
        [NoCopy] private string m_Tag = "Untagged";
        [NoCopy] private int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            m_Name = name ?? "";
            bool rect = components != null && components.Contains(typeof(RectTransform));
            AttachRaw(rect ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components ?? new Type[0])
                if (type != typeof(Transform) && type != typeof(RectTransform)) AddComponent(type);
        }

        // For Instantiate: a bare object without any component.
        internal GameObject(bool bare) { }

        public Transform transform => (Transform)m_Components[0];
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and reports an error for any
        /// other value.
        /// </summary>
        public int layer { get => m_Layer; set => m_Layer = value; }
        /// <summary>
        /// Any string is stored and null becomes Untagged; Unity accepts only tags defined in the
        /// project and reports an error for others.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t is not null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            Lifecycle.HierarchyChanged(this);
        }

        internal void CopyStateFrom(GameObject other)
        {
            m_Name = other.m_Name;
            m_ActiveSelf = other.m_ActiveSelf;
            m_Tag = other.m_Tag;
            m_Layer = other.m_Layer;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add a component of type " + componentType);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && transform is not RectTransform) ReplaceTransformWithRect();
                return transform;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = AttachRaw(componentType);
            if (c is MonoBehaviour mb && activeInHierarchy) Lifecycle.Wake(mb);
            return c;
        }

        internal Component AttachRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        private void ReplaceTransformWithRect()
        {
            var old = transform;
            var rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
            rt.m_GameObject = this;
            m_Components[0] = rt;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (rt.m_Parent is not null) rt.m_Parent.m_Children[rt.m_Parent.m_Children.IndexOf(old)] = rt;
            rt.m_Children.AddRange(old.m_Children);
            foreach (var child in rt.m_Children) child.m_Parent = rt;
            rt.localPosition = old.localPosition;
            old.MarkDestroyed();
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.m_Components.OfType<T>());
            foreach (var child in go.transform.m_Children) Collect(child.m_GameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t is not null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
                var c = t.m_GameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }
}
