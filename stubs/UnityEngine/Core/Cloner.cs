// Stand-in for Unity's Instantiate (host engine, not rebuilt): clones a hierarchy and copies serializable fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Each clone component is a new instance (constructor runs); then public and [SerializeField] fields are copied
    // (not [NonSerialized], readonly, delegates or UnityEvents). References to objects inside the original hierarchy
    // point at the clone's counterparts; arrays and List<T> are copied element-wise; [Serializable] classes deep-copied.
    internal static class Cloner
    {
        private sealed class RefComparer : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
            public int GetHashCode(Object o) => RuntimeHelpers.GetHashCode(o);
        }

        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly object Skip = new object();

        internal static GameObject RootOf(Object clone) => clone as GameObject ?? (clone as Component)?.gameObject;

        internal static Object Clone(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = RootOf(original);
            if (source == null)
            {
                // A non-GameObject object is copied shallowly with no constructor run, so the copy
                // shares lists, arrays and other reference fields with the original, whereas
                // Unity's Instantiate copies the serialized data into a new instance.
                Object copy = CopyPlain(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(new RefComparer());
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = Build(source, null, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map, 0);
            // The clone root was built inactive; activating it now sends Awake/OnEnable after all copying.
            root.SetActive(source.activeSelf);
            return map[original];
        }

        private static GameObject Build(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(src.name, src.transform is RectTransform);
            go.m_ActiveSelf = parent != null && src.activeSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            if (parent != null)
            {
                go.transform.m_Parent = parent;
                parent.children.Add(go.transform);
            }
            map[src] = go;
            map[src.transform] = go.transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.transform, go.transform));
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = Hosting.Runtime.AddComponent(go, c.GetType(), false);
                if (copy == null) continue;
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform.children) Build(child.m_GameObject, go.transform, map, pairs);
            return go;
        }

        private static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    // UnityEvent fields keep whatever the clone's constructor set, whereas Unity
                    // copies a UnityEvent's serialized persistent listeners to the clone.
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || IsUnityEvent(f.FieldType)) continue;
                    list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }

        private static bool IsUnityEvent(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.Namespace == "UnityEngine.Events" && t.Name.StartsWith("UnityEvent")) return true;
            return false;
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                object value = CopyValue(f.GetValue(src), map, depth);
                if (!ReferenceEquals(value, Skip)) f.SetValue(dst, value);
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            // Every struct is copied here, including ones without [Serializable], whereas Unity
            // copies only serializable struct types and leaves other struct fields at their
            // initialiser value.
            if (t.IsValueType || value is string) return value;
            if (depth > 10) return Skip;
            if (value is Array array)
            {
                Type element = t.GetElementType();
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object v = CopyValue(array.GetValue(i), map, depth + 1);
                    if (!ReferenceEquals(v, Skip)) copy.SetValue(v, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    object v = CopyValue(item, map, depth + 1);
                    copy.Add(ReferenceEquals(v, Skip) ? null : v);
                }
                return copy;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !IsUnityEvent(t))
            {
                object copy = CreateInstance(t);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return Skip;
        }

        private static object CreateInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        // Non-GameObject assets (materials...): a shallow copy.
        private static Object CopyPlain(Object original) =>
            (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
    }
}
