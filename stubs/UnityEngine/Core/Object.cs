// Stand-in for UnityEngine.Object (the engine is not available here): names, destruction at the end
// of the frame, null-equality for destroyed objects, Instantiate and the Find functions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] internal bool m_dontDestroyOnLoad;
        [NonSerialized] private string m_name = string.Empty;
        /// <summary>
        /// IDs here count up from 1 in creation order, while Unity gives objects created at runtime
        /// negative IDs, so code should not depend on the values.
        /// </summary>
        [NonSerialized] private readonly int m_instanceID = ++s_nextInstanceID;
        private static int s_nextInstanceID;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int GetInstanceID() { return m_instanceID; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", name, GetType().FullName);
        }

        public override bool Equals(object other)
        {
            if (other == null) { return m_destroyed; }
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() { return m_instanceID; }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) { return an && bn; }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        #region Destruction

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) { return; }
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// allowDestroyingAssets is ignored here, so assets are destroyed as well, while Unity
        /// refuses to destroy an asset and logs an error unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) { return; }
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) { return; }
            Component c = target as Component;
            // For an object under a parent, this marks its root here, while Unity applies
            // DontDestroyOnLoad only to root GameObjects and logs a warning otherwise.
            GameObject go = c != null ? c.gameObject : target as GameObject;
            (go != null ? (Object)go.transform.root.gameObject : target).m_dontDestroyOnLoad = true;
        }

        #endregion

        #region Instantiate

        public static Object Instantiate(Object original) { return Serializer.Clone(original, null, null, null); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Serializer.Clone(original, null, position, rotation);
        }

        public static Object Instantiate(Object original, Transform parent) { return Serializer.Clone(original, parent, null, null); }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Serializer.Clone(original, parent, null, null, instantiateInWorldSpace);
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

        #endregion

        #region Find

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type) { return Engine.FindObjects(type).FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object { return Engine.FindObjects(typeof(T)).Cast<T>().ToArray(); }

        public static Object[] FindObjectsOfType(Type type) { return Engine.FindObjects(type).ToArray(); }

        #endregion
    }

    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
