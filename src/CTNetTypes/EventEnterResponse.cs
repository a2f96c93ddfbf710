// GENERATED CODE - DO NOT EDIT BY HAND

namespace CTNetTypes
{
  public class EventEnterResponse : HLNetSerializableObject
  {
    public enum EnterType
    {
      Entered           =  0,
      EventNotOpen      =  1,
      EventNotFound     =  2,
      OtherError        =  3
    }


    private int m_status;
    private int m_enterStatus;

    public EventEnterResponse()
    {
      m_status = 0;
      m_enterStatus = 0;
    }

    public bool serialize(HLNetObjectMapInterface objectMap)
    {
      if (!objectMap.serialize("status", m_status, /* isOptional */ false))
        return false;

      if (!objectMap.serialize("enterStatus", m_enterStatus, /* isOptional */ false))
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
      if (!objectMap.deserialize("status", out m_status, /* isOptional */ false))
        return false;

      if (!objectMap.deserialize("enterStatus", out m_enterStatus, /* isOptional */ false))
        return false;

      return true;
    }

    public static EventEnterResponse fromObject(HLNetObjectMapInterface objectMap)
    {
      EventEnterResponse eventEnterResponse = new EventEnterResponse();

      if (!eventEnterResponse.deserialize(objectMap))
        return null;

      return eventEnterResponse;
    }

    #region Member accessors

    public int Status
    {
      get 
      { 
        return m_status; 
      }

      set
      {
        m_status = value; 
      }
    }

    public int EnterStatus
    {
      get 
      { 
        return m_enterStatus; 
      }

      set
      {
        m_enterStatus = value; 
      }
    }

    #endregion
  }
}


/* end of generated code */
