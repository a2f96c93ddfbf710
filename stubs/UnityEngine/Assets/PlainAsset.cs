// Stand-in for Unity's serialized asset files (the binary asset bundle and Resources formats are not
// rebuilt): the one plain JSON format that AssetBundle, WWW.assetBundle and Resources read.
//
// A file is {"main": "<name>", "objects": [ <entry>, ... ]} ("main" names the bundle's mainAsset; without
// it the first entry is the main one). A bare entry or a bare array of entries is also a file. // comments
// are allowed. Entries:
//   {"name": "Settings", "type": "GameSettings", "fields": { ... }}      a ScriptableObject (or any Object)
//   {"name": "icon_ring", "type": "Sprite"}                               art: a blank placeholder with that name
//   {"name": "Assets/Prefabs/Ring.prefab", "type": "GameObject", "active": true, "tag": "Untagged", "layer": 0,
//    "components": [{"type": "Transform", "fields": {"m_LocalPosition": {"x": 0, "y": 1, "z": 0}}},
//                   {"type": "Ring", "fields": { ... }}],
//    "children": [{"name": "Mesh", "components": [ ... ], "children": [ ... ]}]}
// "type" is a simple or full type name from any loaded assembly (the game's is Assembly-CSharp). An entry's
// name is its asset name; the object's name is the part after the last '/', less the extension when the
// name is a path. GameObjects are prefabs (assets: never woken; Instantiate makes live copies).
// Field values (only the fields Unity serializes: public or [SerializeField], base classes included; a key
// may also be a [FormerlySerializedAs] name, or the field's name without "m_" in any case):
//   numbers, bools, strings; enums by name ("Left", "A, B") or number; arrays for T[] and List<T>;
//   objects for [Serializable] classes/structs and Unity structs ({"x":1,"y":2}, {"r":1,"g":0,"b":0,"a":1},
//   Rect {"x","y","width","height"}, Keyframe {"time","value"}, LayerMask as a number);
//   Object references:
//     "name" or {"ref": "name"}                 another entry of the file (an art type that isn't there
//                                               becomes a placeholder of the field's type with that name)
//     {"path": "Child/Grandchild", "component": "Type"}  inside the GameObject tree being built ("" = its root)
//     {"ref": "Prefab", "path": "Child", "component": "Type"}  inside another entry's tree
//     {"type": "Sprite", "name": "x", "fields": {...}}   an inline entry (type defaults to the field's type)
//   A reference to a GameObject given for a Component field picks that component from it, and back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Serialization;

namespace UnityEngine
{
    /// <summary>The objects read from one plain-format file.</summary>
    internal sealed class PlainFile
    {
        internal readonly List<string> Names = new List<string>();
        internal readonly List<Object> Objects = new List<Object>();
        internal Object Main;

        /// <summary>The entries whose name matches: exactly (any case) first, then by file name without extension.</summary>
        internal IEnumerable<Object> Named(string name)
        {
            for (int i = 0; i < Names.Count; ++i)
            {
                if (string.Equals(Names[i], name, StringComparison.OrdinalIgnoreCase)) { yield return Objects[i]; }
            }
            string key = Key(name);
            for (int i = 0; i < Names.Count; ++i)
            {
                if (!string.Equals(Names[i], name, StringComparison.OrdinalIgnoreCase) && string.Equals(Key(Names[i]), key, StringComparison.OrdinalIgnoreCase))
                {
                    yield return Objects[i];
                }
            }
        }

        private static string Key(string name) { return Path.GetFileNameWithoutExtension(name ?? string.Empty); }

        /// <summary>The first object with that name (any name when null) that is, or has, the type; null if none.</summary>
        internal Object Find(string name, Type type)
        {
            IEnumerable<Object> candidates = name == null ? new[] { Main }.Concat(Objects) : Named(name);
            return candidates.Select(o => As(o, type)).FirstOrDefault(o => o != null);
        }

        internal Object[] All(Type type)
        {
            return Objects.Select(o => As(o, type)).Where(o => o != null).ToArray();
        }

        /// <summary>The object as the type: itself, a GameObject's component, or a component's GameObject.</summary>
        internal static Object As(Object o, Type type)
        {
            if (o == null || type == null || type.IsInstanceOfType(o)) { return o; }
            GameObject go = o as GameObject;
            if (go != null && (typeof(Component).IsAssignableFrom(type) || type.IsInterface)) { return go.GetComponent(type); }
            Component c = o as Component;
            if (c != null && type == typeof(GameObject)) { return c.gameObject; }
            return null;
        }
    }

    internal static class PlainAsset
    {
        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        /// <summary>Reads a file from its JSON text; source names it in messages.</summary>
        internal static PlainFile Read(string json, string source)
        {
            JToken root;
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                root = JToken.ReadFrom(reader, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
            }
            JToken entries = root;
            string main = null;
            if (root is JObject && root["objects"] != null)
            {
                entries = root["objects"];
                main = (string)root["main"];
            }
            if (entries is JObject) { entries = new JArray(entries); }
            if (!(entries is JArray)) { throw new FormatException(source + ": not a plain-format asset file"); }

            Builder b = new Builder { Source = source };
            Engine.AsAssets(() => b.Build((JArray)entries, main));
            foreach (ScriptableObject so in b.Scriptables)
            {
                Engine.Call(so, "Awake");
                Engine.Call(so, "OnEnable");
            }
            return b.File;
        }

        internal static PlainFile Read(byte[] bytes, string source)
        {
            return Read(new StreamReader(new MemoryStream(bytes), true).ReadToEnd(), source);
        }

        /// <summary>A type by full or simple name ("Outer.Inner" or "Outer+Inner" for nested ones) that derives from baseType.</summary>
        internal static Type FindType(string name, Type baseType)
        {
            string key = name + "|" + baseType.FullName;
            Type found;
            if (s_types.TryGetValue(key, out found)) { return found; }
            IEnumerable<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .OrderBy(a => a == typeof(Object).Assembly ? 0 : a.GetName().Name == "Assembly-CSharp" ? 1 : 2).ToList();
            if (!assemblies.Any(a => a.GetName().Name == "Assembly-CSharp"))
            {
                try { assemblies = assemblies.Concat(new[] { Assembly.Load("Assembly-CSharp") }).ToList(); }
                catch (Exception) { }
            }
            foreach (Assembly asm in assemblies)
            {
                string an = asm.GetName().Name;
                if (an.StartsWith("System") || an.StartsWith("Microsoft") || an == "mscorlib" || an == "netstandard" || an == "Newtonsoft.Json") { continue; }
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                found = types.FirstOrDefault(t => baseType.IsAssignableFrom(t)
                    && (t.FullName == name || t.FullName.Replace('+', '.') == name || t.Name == name));
                if (found != null) { break; }
            }
            return s_types[key] = found;
        }

        internal static string ObjectName(string entryName)
        {
            if (string.IsNullOrEmpty(entryName)) { return string.Empty; }
            int slash = entryName.LastIndexOfAny(new[] { '/', '\\' });
            return slash < 0 ? entryName : Path.GetFileNameWithoutExtension(entryName.Substring(slash + 1));
        }

        /// <summary>A blank object of an art type (Sprite, Texture2D, AudioClip, Material, Shader, Mesh, ...).</summary>
        internal static Object Placeholder(Type type, string name)
        {
            Object o;
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                o = (Object)Serializer.CreateInstance(type);
            }
            else
            {
                o = null;
                foreach (ConstructorInfo ctor in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length))
                {
                    try
                    {
                        o = (Object)ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
                        break;
                    }
                    catch (Exception) { }
                }
                if (o == null) { o = (Object)Serializer.CreateInstance(type); }
            }
            o.name = name ?? string.Empty;
            return o;
        }

        private static bool IsArt(Type t)
        {
            return !t.IsAbstract && t != typeof(Object) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject)
                && !typeof(ScriptableObject).IsAssignableFrom(t) && t != typeof(AssetBundle);
        }

        private sealed class Builder
        {
            internal string Source;
            internal readonly PlainFile File = new PlainFile();
            internal readonly List<ScriptableObject> Scriptables = new List<ScriptableObject>();
            // Objects whose fields are set once every entry exists: (object, fields, root of its GameObject tree).
            private readonly List<Tuple<Object, JObject, GameObject>> m_pending = new List<Tuple<Object, JObject, GameObject>>();

            internal PlainFile Build(JArray entries, string main)
            {
                foreach (JToken entry in entries)
                {
                    JObject e = entry as JObject;
                    string name = e == null ? null : (string)e["name"];
                    Object o = e == null ? null : Create(e, null);
                    if (o == null) { continue; }
                    File.Names.Add(name ?? string.Empty);
                    File.Objects.Add(o);
                }
                for (int i = 0; i < m_pending.Count; ++i)
                {
                    SetFields(m_pending[i].Item1, m_pending[i].Item2, m_pending[i].Item3);
                }
                File.Main = main != null ? File.Named(main).FirstOrDefault() : File.Objects.FirstOrDefault();
                if (main != null && File.Main == null) { Warn("main asset '" + main + "' is not in the file"); }
                return File;
            }

            private static readonly string[] s_entryKeys = { "name", "type", "fields", "active", "tag", "layer", "components", "children" };

            private void Warn(string message) { Debug.LogWarning(Source + ": " + message); }

            /// <summary>Creates an entry's object (fields come later); defaultType is used when it names no type.</summary>
            private Object Create(JObject e, Type defaultType)
            {
                string typeName = (string)e["type"];
                string name = (string)e["name"];
                foreach (JProperty p in e.Properties().Where(p => Array.IndexOf(s_entryKeys, p.Name) < 0))
                {
                    Warn(string.Format("entry '{0}': unknown key '{1}' (an entry's fields go in \"fields\")", name, p.Name));
                }
                if (typeName == null && (e["components"] != null || e["children"] != null)) { typeName = "GameObject"; }
                Type type = typeName == null ? defaultType : FindType(typeName, typeof(Object));
                if (type == null)
                {
                    Debug.LogError(string.Format("{0}: unknown type '{1}' for '{2}'", Source, typeName, name));
                    return null;
                }
                if (type == typeof(GameObject)) { return CreateGameObject(e, null); }
                if (typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                {
                    Debug.LogError(string.Format("{0}: '{1}' can't be an asset of its own ({2})", Source, name, type.Name));
                    return null;
                }
                Object o;
                ScriptableObject so = null;
                if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    o = so = (ScriptableObject)Serializer.CreateInstance(type);
                    o.name = ObjectName(name);
                    Scriptables.Add(so);
                }
                else { o = Placeholder(type, ObjectName(name)); }
                JObject fields = e["fields"] as JObject;
                if (fields != null) { m_pending.Add(Tuple.Create(o, fields, (GameObject)null)); }
                return o;
            }

            private GameObject CreateGameObject(JObject e, GameObject root)
            {
                GameObject go = new GameObject(ObjectName((string)e["name"]));
                root = root ?? go;
                if (e["active"] != null) { go.m_activeSelf = (bool)e["active"]; }
                if (e["tag"] != null) { go.tag = (string)e["tag"]; }
                if (e["layer"] != null) { go.layer = e["layer"].Type == JTokenType.String ? LayerMask.NameToLayer((string)e["layer"]) : (int)e["layer"]; }
                foreach (JObject c in (e["components"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    string typeName = (string)c["type"];
                    Type type = typeName == null ? null : FindType(typeName, typeof(Component));
                    if (type == null || type.IsAbstract)
                    {
                        Debug.LogError(string.Format("{0}: unknown component type '{1}' on '{2}'", Source, typeName, go.name));
                        continue;
                    }
                    Component comp = go.AddComponentInternal(type, false);
                    JObject fields = c["fields"] as JObject;
                    if (fields != null) { m_pending.Add(Tuple.Create((Object)comp, fields, root)); }
                }
                foreach (JObject c in (e["children"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    GameObject child = CreateGameObject(c, root);
                    child.transform.m_parent = go.transform;
                    go.transform.m_children.Add(child.transform);
                }
                return go;
            }

            private void SetFields(object target, JObject fields, GameObject root)
            {
                Type type = target.GetType();
                FieldInfo[] all = Serializer.SerializedFields(type);
                foreach (JProperty p in fields.Properties())
                {
                    FieldInfo f = all.FirstOrDefault(x => x.Name == p.Name)
                        ?? all.FirstOrDefault(x => x.GetCustomAttributes<FormerlySerializedAsAttribute>().Any(a => a.oldName == p.Name))
                        ?? all.FirstOrDefault(x => string.Equals(Bare(x.Name), Bare(p.Name), StringComparison.OrdinalIgnoreCase));
                    PropertyInfo prop = null;
                    if (f == null && type.IsValueType && type.Namespace == "UnityEngine")
                    {
                        prop = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                        if (prop != null && (!prop.CanWrite || prop.GetIndexParameters().Length > 0)) { prop = null; }
                    }
                    if (f == null && prop == null)
                    {
                        Warn(string.Format("{0} has no serialized field '{1}'", type.Name, p.Name));
                        continue;
                    }
                    try
                    {
                        if (f != null) { f.SetValue(target, Value(p.Value, f.FieldType, root)); }
                        else { prop.SetValue(target, Value(p.Value, prop.PropertyType, root)); }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(string.Format("{0}: {1}.{2}: {3}", Source, type.Name, p.Name, ex.Message));
                    }
                }
            }

            private static string Bare(string name) { return name.StartsWith("m_") ? name.Substring(2) : name; }

            private object Value(JToken tok, Type t, GameObject root)
            {
                if (tok == null || tok.Type == JTokenType.Null) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
                if (typeof(Object).IsAssignableFrom(t)) { return Reference(tok, t, root); }
                if (t.IsEnum)
                {
                    return tok.Type == JTokenType.String ? Enum.Parse(t, (string)tok, true) : Enum.ToObject(t, tok.ToObject<long>());
                }
                if (t.IsPrimitive || t == typeof(string)) { return tok.ToObject(t); }
                if (t == typeof(LayerMask) && tok is JValue) { return (LayerMask)tok.ToObject<int>(); }
                if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    JArray arr = tok as JArray;
                    if (arr == null) { throw new FormatException("expected an array for " + t.Name); }
                    Type el = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    IList list = t.IsArray ? (IList)Array.CreateInstance(el, arr.Count) : (IList)Activator.CreateInstance(t);
                    for (int i = 0; i < arr.Count; ++i)
                    {
                        object v = Value(arr[i], el, root);
                        if (t.IsArray) { list[i] = v; } else { list.Add(v); }
                    }
                    return list;
                }
                JObject o = tok as JObject;
                if (o == null) { throw new FormatException(string.Format("expected an object for {0}, got {1}", t.Name, tok.Type)); }
                object value = t.IsValueType ? Activator.CreateInstance(t) : Serializer.CreateInstance(t);
                SetFields(value, o, root);
                return value;
            }

            private Object Reference(JToken tok, Type t, GameObject root)
            {
                JObject o = tok as JObject;
                if (tok.Type == JTokenType.String) { o = new JObject(new JProperty("ref", (string)tok)); }
                if (o == null) { throw new FormatException("expected a reference for " + t.Name); }
                if (o["ref"] == null && o["path"] == null && o["component"] == null)
                {
                    Object inline = Create(o, t);
                    return PlainFile.As(inline, t);
                }
                string refName = (string)o["ref"];
                Object target = root;
                if (refName != null)
                {
                    target = File.Named(refName).FirstOrDefault();
                    if (target == null)
                    {
                        if (IsArt(t) && o["path"] == null && o["component"] == null) { return Placeholder(t, ObjectName(refName)); }
                        Warn(string.Format("reference to '{0}' ({1}): no such object in the file", refName, t.Name));
                        return null;
                    }
                }
                else if (root == null)
                {
                    Warn("a path reference outside a GameObject: " + o.ToString(Formatting.None));
                    return null;
                }
                string path = (string)o["path"];
                if (!string.IsNullOrEmpty(path) && path != ".")
                {
                    GameObject go = PlainFile.As(target, typeof(GameObject)) as GameObject;
                    Transform found = go == null ? null : go.transform.Find(path);
                    if (found == null)
                    {
                        Warn(string.Format("reference to '{0}' ({1}): no child '{2}'", target != null ? target.name : "?", t.Name, path));
                        return null;
                    }
                    target = found.gameObject;
                }
                string componentName = (string)o["component"];
                if (componentName != null)
                {
                    Type ct = FindType(componentName, typeof(Component));
                    target = ct == null ? null : PlainFile.As(target, ct);
                    if (target == null) { Warn(string.Format("reference {0}: no component '{1}'", o.ToString(Formatting.None), componentName)); return null; }
                }
                Object result = PlainFile.As(target, t);
                if (result == null) { Warn(string.Format("reference {0} is not a {1}", o.ToString(Formatting.None), t.Name)); }
                return result;
            }
        }
    }
}
