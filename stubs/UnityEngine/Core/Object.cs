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
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original);

        public static void DestroyImmediate(Object obj) => Runtime.DestroyNow(obj);

        // Sees components on active scene objects only (not prefabs, not destroyed).
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Component c in Runtime.Live<Component>())
                if (c is T t && c.gameObject.activeInHierarchy) return t;
            return null;
        }
    }
}
