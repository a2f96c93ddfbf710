/*
 * Wraps one Newtonsoft JObject and gives typed, keyed reads and writes over it, which the
 * CTNetTypes messages serialize themselves with. Writes go through Write, which never fails by
 * itself. Nested objects and arrays are built in fresh child maps and attached only when every
 * part succeeded. Reads go through Read, which checks presence, null and JSON type before
 * converting and turns any conversion exception into a false result.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// A JSON object read and written by key. A read fails when a required key is missing or a value
/// has the wrong JSON type; the out value is then the type's default.
/// </summary>
public class HLNetObjectMap : HLNetObjectMapInterface
{
    private JObject m_object;

    public HLNetObjectMap()
    {
        m_object = new JObject();
    }

    /// <summary>
    /// The given JObject is kept by reference, so writes through this map change it.
    /// </summary>
    public HLNetObjectMap(JObject jsonObject)
    {
        m_object = jsonObject;
    }

    public JObject JSONObject
    {
        get { return m_object; }
    }

    public bool serialize(string name, int value, bool isOptional = false) { return Write(name, new JValue(value), isOptional); }
    public bool serialize(string name, long value, bool isOptional = false) { return Write(name, new JValue(value), isOptional); }
    public bool serialize(string name, bool value, bool isOptional = false) { return Write(name, new JValue(value), isOptional); }
    public bool serialize(string name, float value, bool isOptional = false) { return Write(name, new JValue(value), isOptional); }
    public bool serialize(string name, string value, bool isOptional = false) { return Write(name, value == null ? null : new JValue(value), isOptional); }
    public bool serialize(string name, int[] value, bool isOptional = false) { return Write(name, value == null ? null : new JArray(value), isOptional); }

    public bool serialize<T>(string name, T value, bool isOptional = false) where T : HLNetSerializableObject
    {
        if (value == null)
        {
            return Write(name, null, isOptional);
        }
        HLNetObjectMap child = new HLNetObjectMap();
        // If the child fails to serialize, the && skips the write and the key is not set.
        return value.serialize(child) && Write(name, child.m_object, isOptional);
    }

    public bool serialize<T>(string name, T[] value, bool isOptional = false) where T : HLNetSerializableObject
    {
        if (value == null)
        {
            return Write(name, null, isOptional);
        }
        JArray array = new JArray();
        foreach (T item in value)
        {
            HLNetObjectMap child = new HLNetObjectMap();
            // One null or failing element fails the whole array, and the key is not written.
            if (item == null || !item.serialize(child))
            {
                return false;
            }
            array.Add(child.m_object);
        }
        return Write(name, array, isOptional);
    }

    /// <summary>
    /// A JSON float such as 3.0 fails an int or long read. An integer too large for int fails when
    /// the cast throws.
    /// </summary>
    public bool deserialize(string name, out int value, bool isOptional = false) { return Read(name, isOptional, JTokenType.Integer, t => (int)t, out value); }
    public bool deserialize(string name, out long value, bool isOptional = false) { return Read(name, isOptional, JTokenType.Integer, t => (long)t, out value); }
    public bool deserialize(string name, out bool value, bool isOptional = false) { return Read(name, isOptional, JTokenType.Boolean, t => (bool)t, out value); }
    public bool deserialize(string name, out float value, bool isOptional = false) { return Read(name, isOptional, JTokenType.Float, t => (float)t, out value); }
    public bool deserialize(string name, out string value, bool isOptional = false) { return Read(name, isOptional, JTokenType.String, t => (string)t, out value); }
    public bool deserialize(string name, out int[] value, bool isOptional = false) { return Read(name, isOptional, JTokenType.Array, t => t.ToObject<int[]>(), out value); }

    public bool deserialize<T>(string name, out T value, bool isOptional = false) where T : HLNetSerializableObject, new()
    {
        return Read(name, isOptional, JTokenType.Object, t => ReadObject<T>(t), out value);
    }

    public bool deserialize<T>(string name, out T[] value, bool isOptional = false) where T : HLNetSerializableObject, new()
    {
        // Each element goes through ReadObject. A non-object or failing element throws
        // FormatException, which Read catches, so one bad element fails the whole array read.
        return Read(name, isOptional, JTokenType.Array, t => Array.ConvertAll(((JArray)t).Children().ToArray(), ReadObject<T>), out value);
    }

    private bool Write(string name, JToken token, bool isOptional)
    {
        if (token == null && isOptional)
        {
            return true;
        }
        // A required null is kept as an explicit JSON null, and an existing key is replaced.
        m_object[name] = token ?? JValue.CreateNull();
        return true;
    }

    /// <summary>
    /// A present null is read as the default; an integer also reads as a float.
    /// </summary>
    private bool Read<V>(string name, bool isOptional, JTokenType type, Func<JToken, V> convert, out V value)
    {
        value = default(V);
        JToken token;
        if (!m_object.TryGetValue(name, out token))
        {
            // A missing key is a success only for optional reads, with the value left at its
            // default.
            return isOptional;
        }
        if (token.Type == JTokenType.Null)
        {
            // For a present null, string, arrays and objects read as null even when required. int,
            // long, bool and float succeed only if optional, so a required "giftQuantity": null
            // fails.
            return !typeof(V).IsValueType || isOptional;
        }
        // Example: 5 passes a float read as 5.0, while 5.0 fails an int read.
        if (token.Type != type && !(type == JTokenType.Float && token.Type == JTokenType.Integer))
        {
            return false;
        }
        try
        {
            value = convert(token);
            return true;
        }
        catch (Exception)
        {
            value = default(V);
            return false;
        }
    }

    private static T ReadObject<T>(JToken token) where T : HLNetSerializableObject, new()
    {
        T item = new T();
        // The type check matters for array elements, which Read does not check one by one.
        if (token.Type != JTokenType.Object || !item.deserialize(new HLNetObjectMap((JObject)token)))
        {
            throw new FormatException(typeof(T).Name);
        }
        return item;
    }
}
