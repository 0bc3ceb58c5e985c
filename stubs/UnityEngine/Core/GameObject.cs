// Stand-in for Unity's GameObject (host engine, not rebuilt): components, active flags, layer, Find.
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool isAssetRoot;      // set by Runtime.RegisterPrefab

        public GameObject(string name) : this(name, false) { }

        // Unity's form: new GameObject("Panel", typeof(RectTransform), typeof(Image)).
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        internal GameObject(string name, bool rectTransform)
        {
            m_Name = name ?? "";
            Transform tr = rectTransform ? new RectTransform() : new Transform();
            tr.m_GameObject = this;
            components.Add(tr);
            Runtime.RegisterObject(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;

        /// <summary>
        /// Any int is stored, whereas Unity accepts only layers 0 to 31 and logs an error for
        /// others.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws for a tag that is not defined
        /// in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        // A registered prefab (and anything below it) is an asset: no messages, invisible to Find and physics.
        internal bool IsAsset
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                    if (t.m_GameObject.isAssetRoot) return true;
                return false;
            }
        }

        public void SetActive(bool value)
        {
            // On a destroyed object, SetActive returns without doing anything, whereas Unity
            // throws a MissingReferenceException for calls on a destroyed GameObject.
            if (m_ActiveSelf == value || destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            Runtime.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) => Runtime.AddComponent(this, type, true);

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
                if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        // Depth first, the object itself first; inactive objects only when includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (includeInactive || go.activeInHierarchy)
                foreach (Component c in go.components)
                    if (c is T t && !c.destroyed) list.Add(t);
            foreach (Transform child in go.transform.children.ToArray())
                Collect(child.m_GameObject, includeInactive, list);
        }

        // Unity 5: only components on active objects are returned.
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy) continue;
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // Active scene objects only. A name with '/' is a path ("/Root/Child" from a root object).
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            foreach (GameObject go in Runtime.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (rooted && go.transform.m_Parent != null) continue;
                if (slash < 0)
                {
                    if (go.name == path) return go;
                    continue;
                }
                if (go.name != path.Substring(0, slash)) continue;
                Transform found = go.transform.FindActive(path.Substring(slash + 1));
                if (found != null) return found.gameObject;
            }
            return null;
        }
    }
}
