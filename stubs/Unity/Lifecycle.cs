// Stand-in for the Unity engine (UnityEngine): the player loop's messages, Destroy, and Instantiate's copy of a
// hierarchy. Not the real engine; just enough for the plug-in to run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Drives behaviour messages by reflection: Find looks up a parameterless instance method by
    /// name up the class chain and caches hits and misses, Wake and HierarchyChanged send Awake
    /// once and OnEnable or OnDisable as activity changes, Destroy disables and retires a whole
    /// subtree before marking it destroyed, and StartAndUpdate runs Start then Update over a
    /// snapshot of the registered behaviours. Cloner copies a hierarchy, remaps references into it,
    /// then lets HierarchyChanged wake the copy.
    /// </summary>
    internal static class Lifecycle
    {
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();

        private static MethodInfo Find(Type type, string message)
        {
            if (s_Messages.TryGetValue((type, message), out var found)) return found;
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            return s_Messages[(type, message)] = found;
        }

        // Runs a message if the object's class has it; an exception is logged and the caller goes on, as in Unity.
        internal static void Call(Object target, string message)
        {
            var method = Find(target.GetType(), message);
            if (method == null) return;
            // The result of Invoke is dropped, so a message written as an IEnumerator only creates
            // its iterator here and its body never runs, unlike Unity, which starts such a Start
            // as a coroutine.
            try { method.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || mb.m_Dying) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
            }
            RefreshEnabled(mb);
        }

        // OnEnable/OnDisable when the behaviour starts or stops being awake, enabled and active in hierarchy.
        internal static void RefreshEnabled(MonoBehaviour mb)
        {
            bool on = !mb.m_Destroyed && !mb.m_Dying && mb.m_Awoken && mb.enabled && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy;
            if (on == mb.m_EnabledCalled) return;
            mb.m_EnabledCalled = on;
            Call(mb, on ? "OnEnable" : "OnDisable");
        }

        // After activeSelf or the parent changed: wake what is now active, disable what no longer is.
        internal static void HierarchyChanged(GameObject root)
        {
            if (root.m_Destroyed || root.m_Dying) return;
            bool active = root.activeInHierarchy;
            foreach (var c in root.m_Components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    if (active) Wake(mb);
                    else RefreshEnabled(mb);
                }
            if (root.m_Destroyed) return;
            foreach (var child in root.transform.m_Children.ToArray()) HierarchyChanged(child.m_GameObject);
        }

        /// <summary>
        /// Destruction happens at once, with OnDisable, OnDestroy and detaching from the parent,
        /// unlike Unity's Destroy, which waits until the end of the current frame.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.m_Destroyed || obj.m_Dying) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            obj.m_Dying = true;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                Subtree(go, all);
                var behaviours = all.SelectMany(g => g.m_Components).OfType<MonoBehaviour>().ToList();
                foreach (var g in all) g.m_Dying = true;
                foreach (var mb in behaviours) mb.m_Dying = true;
                foreach (var mb in behaviours) Disable(mb);
                foreach (var mb in behaviours) Retire(mb);
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                foreach (var g in all)
                {
                    foreach (var c in g.m_Components) c.MarkDestroyed();
                    g.MarkDestroyed();
                }
                return;
            }
            if (obj is Component c2)
            {
                if (c2 is MonoBehaviour mb)
                {
                    Disable(mb);
                    Retire(mb);
                }
                c2.m_GameObject?.m_Components.Remove(c2);
            }
            obj.MarkDestroyed();
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_EnabledCalled) return;
            mb.m_EnabledCalled = false;
            Call(mb, "OnDisable");
        }

        // OnDestroy only for behaviours that were awake, as in Unity.
        private static void Retire(MonoBehaviour mb)
        {
            if (mb.m_Awoken) Call(mb, "OnDestroy");
        }

        private static void Subtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.m_Children) Subtree(child.m_GameObject, into);
        }

        /// <summary>
        /// Only Start and Update are sent here; Unity's FixedUpdate and LateUpdate are never
        /// called.
        /// </summary>
        internal static void StartAndUpdate()
        {
            var list = s_Behaviours.ToArray();
            foreach (var mb in list)
                if (!mb.m_Started && mb.m_Awoken && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    Call(mb, "Start");
                }
            foreach (var mb in list)
                if (mb.m_Started && mb.isActiveAndEnabled) Call(mb, "Update");
            s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
        }

        internal static void DestroyAll()
        {
            foreach (var go in Object.LiveObjects().OfType<GameObject>().Where(g => g.transform.m_Parent is null).ToList())
                Destroy(go);
            foreach (var obj in Object.LiveObjects()) Destroy(obj);
            s_Behaviours.Clear();
        }
    }

    // Instantiate: copies a GameObject hierarchy with every component, then points references that lead into the
    // original hierarchy at the copy's counterparts. Assets (materials, textures...) are not instantiated here.
    internal static class Cloner
    {
        private sealed class RefComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        private static readonly object Keep = new object();
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (original is null || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new NotSupportedException("Only GameObjects and components are instantiated here.");

            var map = new Dictionary<object, object>(new RefComparer());
            var pairs = new List<(Object, Object)>();
            var root = CopyTree(srcGo, null, map, pairs);
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map, 0);
            root.m_Name = srcGo.m_Name + "(Clone)";

            Transform st = srcGo.transform, rt = root.transform;
            if (parent is not null) rt.AttachTo(parent);
            if (hasPose)
            {
                rt.position = position;
                rt.rotation = rotation;
            }
            else if (parent is null || worldSpace)
            {
                rt.position = st.position;
                rt.rotation = st.rotation;
            }
            Lifecycle.HierarchyChanged(root);
            return (Object)map[original];
        }

        private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Object, Object)> pairs)
        {
            var go = new GameObject(true);
            go.CopyStateFrom(src);
            map[src] = go;
            foreach (var c in src.m_Components)
            {
                var copy = go.AttachRaw(c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            if (parent is not null)
            {
                go.transform.m_Parent = parent;
                parent.m_Children.Add(go.transform);
            }
            foreach (var child in src.transform.m_Children) CopyTree(child.m_GameObject, go.transform, map, pairs);
            return go;
        }

        /// <summary>
        /// All instance fields are copied, private ones included unless marked NonSerialized or
        /// NoCopy, unlike Unity's Instantiate, which copies private fields only when they carry
        /// SerializeField.
        /// </summary>
        private static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsNotSerialized && !f.IsDefined(typeof(NoCopyAttribute), false)));
            return s_Fields[type] = list.ToArray();
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(src.GetType()))
            {
                var value = CopyValue(f.GetValue(src), map, depth);
                if (!ReferenceEquals(value, Keep)) f.SetValue(dst, value);
            }
        }

        private static bool IsSystem(Type t) => t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System");

        // Returns the value for the copy, or Keep when the copy keeps what its own constructor gave it (delegates
        // and collections other than arrays and List<T>, which Unity does not serialize either).
        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string: return value;
                case Delegate: return Keep;
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(Element(array.GetValue(i), map, depth), i);
                    return copy;
                }
            }
            var type = value.GetType();
            if (type.IsValueType) return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) copy.Add(Element(item, map, depth));
                return copy;
            }
            if (value is IEnumerable && IsSystem(type)) return Keep;
            if (type.IsDefined(typeof(SerializableAttribute), false) && !IsSystem(type) && depth < 10)
            {
                var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : FormatterServices.GetUninitializedObject(type);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }

        private static object Element(object item, Dictionary<object, object> map, int depth)
        {
            var copy = CopyValue(item, map, depth);
            return ReferenceEquals(copy, Keep) ? item : copy;
        }
    }
}
