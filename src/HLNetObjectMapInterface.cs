/// <summary>
/// Typed access by key to one JSON object. isOptional: the key may be missing (read) or is left
/// out when its value is null (write); a required key must be present, null or not.
/// </summary>
public interface HLNetObjectMapInterface
{
    bool serialize(string name, int value, bool isOptional = false);
    bool serialize(string name, long value, bool isOptional = false);
    bool serialize(string name, bool value, bool isOptional = false);
    bool serialize(string name, float value, bool isOptional = false);
    bool serialize(string name, string value, bool isOptional = false);
    bool serialize(string name, int[] value, bool isOptional = false);
    bool serialize<T>(string name, T value, bool isOptional = false) where T : HLNetSerializableObject;
    bool serialize<T>(string name, T[] value, bool isOptional = false) where T : HLNetSerializableObject;

    bool deserialize(string name, out int value, bool isOptional = false);
    bool deserialize(string name, out long value, bool isOptional = false);
    bool deserialize(string name, out bool value, bool isOptional = false);
    bool deserialize(string name, out float value, bool isOptional = false);
    bool deserialize(string name, out string value, bool isOptional = false);
    bool deserialize(string name, out int[] value, bool isOptional = false);
    bool deserialize<T>(string name, out T value, bool isOptional = false) where T : HLNetSerializableObject, new();
    bool deserialize<T>(string name, out T[] value, bool isOptional = false) where T : HLNetSerializableObject, new();
}
