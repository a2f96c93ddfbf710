// GENERATED CODE - DO NOT EDIT BY HAND

namespace CTNetTypes
{
  public class CheckNameRequest : HLNetSerializableObject
  {
    private string m_name;

    public CheckNameRequest()
    {
      m_name = null;
    }

    public bool serialize(HLNetObjectMapInterface objectMap)
    {
      if (!objectMap.serialize("name", m_name, /* isOptional */ false))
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
      if (!objectMap.deserialize("name", out m_name, /* isOptional */ false))
        return false;

      return true;
    }

    public static CheckNameRequest fromObject(HLNetObjectMapInterface objectMap)
    {
      CheckNameRequest checkNameRequest = new CheckNameRequest();

      if (!checkNameRequest.deserialize(objectMap))
        return null;

      return checkNameRequest;
    }

    #region Member accessors

    public string Name
    {
      get 
      { 
        return m_name; 
      }

      set
      {
        m_name = value; 
      }
    }

    #endregion
  }

}


/* end of generated code */
