// Stand-in for Unity's Resources and TextAsset (host engine, not rebuilt): registered prefabs and text files beside the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] textExtensions = { ".csv", ".txt", ".json", ".bytes" };
        private static readonly Dictionary<string, TextAsset> texts = new Dictionary<string, TextAsset>();

        // A prefab registered by the host (Runtime.RegisterPrefab), else a text asset from
        // <AppContext.BaseDirectory>/Resources/<path>.csv|.txt|.json|.bytes; null when missing, as in Unity.
        public static Object Load(string path)
        {
            if (path == null) return null;
            if (Runtime.prefabs.TryGetValue(path, out Object prefab)) return prefab;
            if (texts.TryGetValue(path, out TextAsset cached)) return cached;
            foreach (string ext in textExtensions)
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                if (!File.Exists(file)) continue;
                TextAsset asset = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                texts[path] = asset;
                return asset;
            }
            return null;
        }

        // With a component type, returns that component on the prefab's root object.
        public static T Load<T>(string path) where T : Object
        {
            Object obj = Load(path);
            if (obj is T t) return t;
            GameObject go = Cloner.RootOf(obj);
            if (go is T root) return root;
            if (go != null && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
            return null;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text
        {
            get
            {
                // Strip a UTF-8 byte order mark, as Unity does.
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
    }
}
