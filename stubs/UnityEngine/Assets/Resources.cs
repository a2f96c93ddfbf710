// Stand-in for UnityEngine.Resources (the engine is not available here): Load(path) reads
// <root>/Assets/Resources/<path>.json, a plain-format file (see PlainAsset.cs), once, and returns its main
// object (or its first object of the asked type); null when there's no such file, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, PlainFile> s_loaded = new Dictionary<string, PlainFile>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) { throw new ArgumentNullException("path"); }
            string file = Locate(Path.Combine(Application.dataPath, "Resources"), path + ".json");
            if (file == null) { return null; }
            PlainFile loaded;
            if (!s_loaded.TryGetValue(file, out loaded) || loaded.Objects.Any(o => o == null))
            {
                try { loaded = PlainAsset.Read(File.ReadAllText(file), file); }
                catch (Exception e)
                {
                    Debug.LogError(string.Format("Resources.Load(\"{0}\"): {1}", path, e.Message));
                    return null;
                }
                s_loaded[file] = loaded;
            }
            return loaded.Find(null, systemTypeInstance ?? typeof(Object));
        }

        /// <summary>Loaded resources stay cached (the game holds on to what it loaded); the operation is done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }

        /// <summary>The file at the relative path under the folder, each part matched in any case (as Unity's lookup is); null if none.</summary>
        private static string Locate(string folder, string relative)
        {
            string current = folder;
            string[] parts = relative.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; ++i)
            {
                string next = Path.Combine(current, parts[i]);
                bool last = i == parts.Length - 1;
                if (last ? !File.Exists(next) : !Directory.Exists(next))
                {
                    if (!Directory.Exists(current)) { return null; }
                    next = (last ? Directory.GetFiles(current) : Directory.GetDirectories(current))
                        .FirstOrDefault(p => string.Equals(Path.GetFileName(p), parts[i], StringComparison.OrdinalIgnoreCase));
                    if (next == null) { return null; }
                }
                current = next;
            }
            return parts.Length == 0 ? null : current;
        }
    }
}
