// Stand-in for Unity's serializer as Instantiate uses it (the engine is not available here): which
// fields are serialized, and the copy that Instantiate makes of them, with references inside the
// copied tree pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Public and [SerializeField] instance fields of a serializable type, base classes first.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] fields;
            if (s_fields.TryGetValue(type, out fields)) { return fields; }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        && IsSerializable(f.FieldType)));
            }
            return s_fields[type] = list.ToArray();
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) { return true; }
            if (t.IsArray) { return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType()); }
            if (t.IsGenericType) { return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]); }
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) { return false; }
            return (t.Attributes & TypeAttributes.Serializable) != 0 || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace = false)
        {
            if (original == null) { throw new ArgumentException("The Object you want to instantiate is null."); }
            Component comp = original as Component;
            GameObject source = comp != null ? comp.gameObject : original as GameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                Object copy = (Object)CreateInstance(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root = null;
            Engine.Batch(() =>
            {
                root = CloneObject(source, map);
                foreach (var pair in map.ToArray())
                {
                    if (pair.Key is Component) { CopyFields(pair.Key, pair.Value, map); }
                }
                root.name = source.name + "(Clone)";
                Transform t = root.transform;
                if (parent != null) { t.SetParent(parent, worldSpace); }
                if (position.HasValue) { t.position = position.Value; }
                if (rotation.HasValue) { t.rotation = rotation.Value; }
            });
            return comp != null ? (Object)map[comp] : root;
        }

        private static GameObject CloneObject(GameObject source, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name);
            go.m_activeSelf = source.m_activeSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            if (source.transform is RectTransform) { go.AddComponentInternal(typeof(RectTransform), false); }
            map[source.transform] = go.transform;
            foreach (Component c in source.m_components.Skip(1))
            {
                if (!c.m_destroyed) { map[c] = go.AddComponentInternal(c.GetType(), false); }
            }
            foreach (Transform child in source.transform.m_children)
            {
                GameObject copy = CloneObject(child.gameObject, map);
                copy.transform.m_parent = go.transform;
                go.transform.m_children.Add(copy.transform);
            }
            return go;
        }

        internal static void CopyFields(object source, object target, Dictionary<object, object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null field value stays null in the copy here, while Unity's serializer does not
            // keep null for a [Serializable] class field and gives the copy a new default
            // instance.
            if (value == null) { return null; }
            Type t = value.GetType();
            Object o = value as Object;
            if (o != null)
            {
                object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (t.IsPrimitive || t.IsEnum || value is string || depth > 10) { return value; }
            if (t.IsArray)
            {
                Array src = (Array)value;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; ++i) { dst.SetValue(CopyValue(src.GetValue(i), map, depth + 1), i); }
                return dst;
            }
            if (value is IList && t.IsGenericType)
            {
                IList dst = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) { dst.Add(CopyValue(item, map, depth + 1)); }
                return dst;
            }
            if (t.IsValueType && t.Namespace == "UnityEngine") { return value; }
            if (!IsSerializable(t)) { return value; }
            object copy = t.IsValueType ? value : CreateInstance(t);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }

        /// <summary>
        /// As Unity's serializer leaves them: no serialized string, array, list or [Serializable]
        /// class field is null (object references stay null).
        /// </summary>
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 7) { return; }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(t) || t.IsValueType) { continue; }
                object value = t == typeof(string) ? string.Empty
                    : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : CreateInstance(t);
                if (!t.IsArray && !(value is string) && !(value is IList)) { FillDefaults(value, depth + 1); }
                f.SetValue(target, value);
            }
        }

        internal static object CreateInstance(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}
