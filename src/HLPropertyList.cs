using System;
using System.Collections.Generic;

/// <summary>
/// The named values of the property store: listeners of OnPropertyStoreSave add theirs, listeners
/// of OnPropertyStoreLoad read them back. Values are kept as text; a missing or unreadable value
/// reads as the type's default.
/// </summary>
public class HLPropertyList
{
    private Dictionary<string, string> m_properties;

    public HLPropertyList(Dictionary<string, string> properties)
    {
        m_properties = properties;
    }

    public void AddProperty<T>(string name, T value)
    {
        m_properties[name] = Convert.ToString(value);
    }

    public bool PropertyValid(string name)
    {
        return m_properties.ContainsKey(name);
    }

    public string AsString(string name)
    {
        string value;
        return m_properties.TryGetValue(name, out value) ? value : null;
    }

    public bool AsBool(string name)
    {
        bool value;
        bool.TryParse(AsString(name), out value);
        return value;
    }

    public int AsInt(string name)
    {
        int value;
        int.TryParse(AsString(name), out value);
        return value;
    }

    public long AsLong(string name)
    {
        long value;
        long.TryParse(AsString(name), out value);
        return value;
    }

    public float AsFloat(string name)
    {
        float value;
        float.TryParse(AsString(name), out value);
        return value;
    }
}
