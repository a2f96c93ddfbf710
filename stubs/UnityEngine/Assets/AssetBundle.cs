// Stand-in for UnityEngine.AssetBundle and AssetBundleRequest (Unity 4 API; the engine is not available
// here): a bundle is one plain-format JSON file (see PlainAsset.cs) whose objects are its assets. Assets
// are found by name as the game asks for them: the entry's name exactly (any case), or by file name
// without extension, so "Assets/Prefabs/strings_English.prefab" finds an entry named "strings_English".
using System;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private PlainFile m_file;

        internal AssetBundle(PlainFile file, string name)
        {
            m_file = file;
            this.name = name ?? string.Empty;
        }

        /// <summary>Reads a bundle from plain-format bytes; logs an error and returns null if they aren't one.</summary>
        internal static AssetBundle FromBytes(byte[] bytes, string source)
        {
            try
            {
                return new AssetBundle(PlainAsset.Read(bytes, source), System.IO.Path.GetFileNameWithoutExtension(source ?? string.Empty));
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("The asset bundle '{0}' can't be loaded: {1}", source, e.Message));
                return null;
            }
        }

        public Object mainAsset { get { return Loaded() ? m_file.Main : null; } }

        public Object Load(string name, Type type)
        {
            if (name == null) { throw new ArgumentNullException("name"); }
            return Loaded() ? m_file.Find(name, type ?? typeof(Object)) : null;
        }

        /// <summary>The asset is ready at once; the request is done when it returns.</summary>
        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            return new AssetBundleRequest { asset = Load(name, type), isDone = true, progress = 1f };
        }

        /// <summary>The bundle's entries of that type (for a component type, the component on each prefab's root).</summary>
        public Object[] LoadAll(Type type) { return Loaded() ? m_file.All(type ?? typeof(Object)) : new Object[0]; }

        /// <summary>Frees the bundle; with true, also destroys the objects loaded from it.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_file == null) { return; }
            if (unloadAllLoadedObjects)
            {
                foreach (Object o in m_file.Objects) { DestroyImmediate(o, true); }
            }
            m_file = null;
            m_destroyed = true;
        }

        private bool Loaded()
        {
            if (m_file == null) { Debug.LogError("The asset bundle '" + name + "' has been unloaded."); }
            return m_file != null;
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
