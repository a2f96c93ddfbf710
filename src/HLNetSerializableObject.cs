/// <summary>
/// What every CTNetTypes message is: it writes itself into and reads itself from an object map.
/// </summary>
public interface HLNetSerializableObject
{
    bool serialize(HLNetObjectMapInterface objectMap);

    bool deserialize(HLNetObjectMapInterface objectMap);
}
