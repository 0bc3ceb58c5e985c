using UnityEngine;
using System.Collections.Generic;

namespace Bingo
{
    /// <summary>
    /// Global message hub. Listeners are kept per tag, and the tag is boxed, so the key is the tag's
    /// type plus its value: GameEventTags.X and RecordEvent.X never reach each other's listeners.
    /// </summary>
    public static class Messenger
    {
        public delegate void Handler(params object[] args);

        static private Dictionary<object, List<Handler>> listeners = new Dictionary<object, List<Handler>>();

        /// <summary>
        /// Registers the handler for the tag. The same handler (same method on the same target) is
        /// kept only once.
        /// </summary>
        static public void AddListener<T>(T tag, Handler handler)
        {
            List<Handler> list;
            if (!listeners.TryGetValue(tag, out list))
            {
                list = new List<Handler>();
                listeners.Add(tag, list);
            }
            if (!list.Contains(handler))
            {
                list.Add(handler);
            }
        }

        static public void RemoveListener<T>(T tag, Handler handler)
        {
            List<Handler> list;
            if (listeners.TryGetValue(tag, out list))
            {
                list.Remove(handler);
            }
        }

        /// <summary>
        /// Calls every listener of the tag with the arguments. Dispatch walks a copy, so listeners
        /// may add or remove listeners while it runs; one removed before its turn is not called. A
        /// listener whose target is a destroyed UnityEngine.Object is dropped instead of called.
        /// </summary>
        static public void Send<T>(T tag, params object[] args)
        {
            List<Handler> list;
            if (!listeners.TryGetValue(tag, out list) || list.Count == 0)
            {
                return;
            }

            Handler[] handlers = list.ToArray();
            for (int i = 0; i < handlers.Length; i++)
            {
                Handler handler = handlers[i];
                if (!list.Contains(handler))
                {
                    continue;
                }

                Object owner = handler.Target as Object;
                if (handler.Target is Object && owner == null)
                {
                    list.Remove(handler);
                    continue;
                }

                handler(args);
            }
        }
    }
}
