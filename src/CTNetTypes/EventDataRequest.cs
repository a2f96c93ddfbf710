// GENERATED CODE - DO NOT EDIT BY HAND

namespace CTNetTypes
{
  public class EventDataRequest : HLNetSerializableObject
  {
    private int[] m_events;

    public EventDataRequest()
    {
      m_events = null;
    }

    public bool serialize(HLNetObjectMapInterface objectMap)
    {
      if (!objectMap.serialize("events", m_events, /* isOptional */ false))
        return false;

      return true;
    }

    public HLNetObjectMap toObject()
    {
      HLNetObjectMap objectMap = new HLNetObjectMap();

      if (!serialize(objectMap))
        return null;

      return objectMap;
    }

    public bool deserialize(HLNetObjectMapInterface objectMap)
    {
      if (!objectMap.deserialize("events", out m_events, /* isOptional */ false))
        return false;

      return true;
    }

    public static EventDataRequest fromObject(HLNetObjectMapInterface objectMap)
    {
      EventDataRequest eventDataRequest = new EventDataRequest();

      if (!eventDataRequest.deserialize(objectMap))
        return null;

      return eventDataRequest;
    }

    #region Member accessors

    public int[] Events
    {
      get 
      { 
        return m_events; 
      }

      set
      {
        m_events = value; 
      }
    }

    #endregion
  }

}


/* end of generated code */
