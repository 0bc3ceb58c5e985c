using UnityEngine;
using System;
using System.Collections.Generic;

namespace Bingo.Talrorex
{
    /// <summary>
    /// Every T in a GameObject's hierarchy (the object itself and all children, inactive ones
    /// included) that passes the filter, grouped by GameObject name. Collected on first use and
    /// kept until Refresh(true).
    /// </summary>
    public class RCollection<T> where T : UnityEngine.Object
    {
        private GameObject context;
        private Func<T, bool> filter;
        private Dictionary<string, List<T>> _cache;

        public RCollection(GameObject context)
            : this(context, null)
        {
        }

        public RCollection(GameObject context, Func<T, bool> filter)
        {
            this.context = context;
            this.filter = filter;
        }

        /// <summary>
        /// Name to every matching object of that name, in hierarchy order.
        /// </summary>
        public Dictionary<string, List<T>> cache
        {
            get
            {
                Refresh(false);
                return _cache;
            }
        }

        /// <summary>
        /// The first live object with that name, or null when there is none.
        /// </summary>
        public T this[string name]
        {
            get
            {
                List<T> list;
                if (name != null && cache.TryGetValue(name, out list))
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i] != null)
                        {
                            return list[i];
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Collects the hierarchy again when forced, or when it was never collected.
        /// </summary>
        public void Refresh(bool force)
        {
            if (_cache != null && !force)
            {
                return;
            }

            Dictionary<string, List<T>> collected = new Dictionary<string, List<T>>();
            Component[] components = context.transform.GetComponentsInChildren<Component>(true);
            for (int i = 0; i < components.Length; i++)
            {
                T item = components[i] as T;
                if (item == null || (filter != null && !filter(item)))
                {
                    continue;
                }

                string key = components[i].gameObject.name;
                List<T> list;
                if (!collected.TryGetValue(key, out list))
                {
                    list = new List<T>();
                    collected.Add(key, list);
                }
                list.Add(item);
            }
            _cache = collected;
        }
    }
}
