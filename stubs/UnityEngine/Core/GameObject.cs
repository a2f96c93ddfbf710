// Stand-in for UnityEngine.GameObject (the engine is not available here): components, activation,
// tags and layers, the Find functions and messages, as Unity runs them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized] internal bool m_activeSelf = true;
        [NonSerialized] internal bool m_isAsset;
        [NonSerialized] internal bool m_activated;
        private string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_isAsset = Engine.CreatingAssets;
            bool rect = components != null && components.Contains(typeof(RectTransform));
            AddComponentInternal(rect ? typeof(RectTransform) : typeof(Transform), false);
            Engine.Register(this);
            if (components != null)
            {
                foreach (Type t in components)
                {
                    if (!typeof(Transform).IsAssignableFrom(t)) { AddComponent(t); }
                }
            }
        }

        public Transform transform { get { return (Transform)m_components[0]; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is stored as the layer here, while Unity logs an error and rejects a value
        /// outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || m_isAsset || !m_activeSelf) { return false; }
                Transform parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public string tag
        {
            get { return m_tag; }
            // Any tag string is stored here and null or empty becomes "Untagged", while Unity
            // throws when a tag is not defined in the Tag Manager.
            set { m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool CompareTag(string tag) { return m_tag == tag; }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) { return; }
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            Engine.ActiveChanged(this, wasActive);
        }

        #region Components

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType) { return AddComponentInternal(componentType, true); }

        internal Component AddComponentInternal(Type componentType, bool addRequired)
        {
            if (componentType == typeof(Transform) && m_components.Count > 0) { return transform; }
            if (typeof(RectTransform) == componentType && m_components.Count > 0)
            {
                return transform is RectTransform ? transform : Transform.ReplaceWithRect(transform);
            }
            if (addRequired)
            {
                foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    {
                        if (t != null && GetComponent(t) == null) { AddComponentInternal(t, true); }
                    }
                }
            }
            // There is no [DisallowMultipleComponent] check here, so a second instance of such a
            // type is added, while Unity refuses it and logs an error.
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Serializer.FillDefaults(c);
            c.m_gameObject = this;
            m_components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c)) { return c; }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            return m_components.FirstOrDefault(c => !c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type));
        }

        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

        public Component[] GetComponents(Type type)
        {
            return m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return ComponentsInChildren(type, includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return ComponentsInChildren(type, includeInactive).ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            result.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public void GetComponentsInChildren<T>(List<T> result) { GetComponentsInChildren(false, result); }

        internal IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !m_isAsset) { yield break; }
            foreach (Component c in GetComponents(type)) { yield return c; }
            foreach (Transform child in transform.m_children.ToArray())
            {
                foreach (Component c in child.gameObject.ComponentsInChildren(type, includeInactive)) { yield return c; }
            }
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy && !m_isAsset) { continue; }
                Component c = t.gameObject.GetComponent(type);
                if (c != null) { return c; }
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) { list.AddRange(t.gameObject.GetComponents<T>()); }
            }
            return list.ToArray();
        }

        #endregion

        #region Messages

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) { return; }
            if (!Engine.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError(string.Format("SendMessage {0} has no receiver!", methodName));
            }
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = false;
            foreach (Transform t in transform.GetComponentsInChildren<Transform>())
            {
                any |= Engine.SendMessage(t.gameObject, methodName, parameter);
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError(string.Format("BroadcastMessage {0} has no receiver!", methodName));
            }
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy) { any |= Engine.SendMessage(t.gameObject, methodName, value); }
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError(string.Format("SendMessageUpwards {0} has no receiver!", methodName));
            }
        }

        #endregion

        #region Find

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) { return null; }
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy || go.name != path[path.Length - 1]) { continue; }
                Transform t = go.transform;
                bool match = true;
                for (int i = path.Length - 2; i >= 0 && match; --i)
                {
                    t = t.parent;
                    match = t != null && t.name == path[i];
                }
                if (match && (!name.StartsWith("/") || t.parent == null)) { return go; }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        /// <summary>
        /// A tag that is not defined just gives null here (and an empty array from
        /// FindGameObjectsWithTag), while Unity throws for a tag not defined in the Tag Manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            return Engine.SceneObjects().FirstOrDefault(go => go.activeInHierarchy && go.m_tag == tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.SceneObjects().Where(go => go.activeInHierarchy && go.m_tag == tag).ToArray();
        }

        #endregion
    }
}
