// Stand-in for Unity's UnityEngine.Object (host engine, not rebuilt): names, destroyed-equals-null, Instantiate, Find.
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        internal readonly int instanceId = ++nextId;
        internal bool destroyed;
        internal string m_Name = "";

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value ?? ""; }
        }

        public int GetInstanceID() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && destroyed);
        public override int GetHashCode() => instanceId;

        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static implicit operator bool(Object o) => Alive(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null), bNull = ReferenceEquals(b, null);
            if (aNull && bNull) return true;
            if (aNull) return !Alive(b);
            if (bNull) return !Alive(a);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        // Instantiate: clones a GameObject (or a component's GameObject) with its whole hierarchy; see Cloner.
        public static Object Instantiate(Object original) => Cloner.Clone(original);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original);

        public static Object Instantiate(Object original, Transform parent)
        {
            Object clone = Cloner.Clone(original);
            Cloner.RootOf(clone)?.transform.SetParent(parent, false);
            return clone;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object clone = Cloner.Clone(original);
            GameObject root = Cloner.RootOf(clone);
            if (root != null)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            return clone;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        public static void DestroyImmediate(Object obj) => Runtime.DestroyNow(obj);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Runtime.DestroyNow(obj);

        // Destroy happens at the end of the current frame (as in Unity), or after t seconds of scaled time.
        public static void Destroy(Object obj) => Runtime.DestroyLater(obj, 0f);
        public static void Destroy(Object obj, float t) => Runtime.DestroyLater(obj, t);

        public static void DontDestroyOnLoad(Object target) { }

        // Sees components on active scene objects only (not prefabs, not destroyed).
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Component c in Runtime.AllComponents())
                if (c is T t && c.gameObject.activeInHierarchy) return t;
            return null;
        }

        public static Object FindObjectOfType(System.Type type)
        {
            foreach (Component c in Runtime.AllComponents())
                if (type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy) return c;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Component c in Runtime.AllComponents())
                if (c is T t && c.gameObject.activeInHierarchy) list.Add(t);
            return list.ToArray();
        }
    }
}
