// GENERATED CODE - DO NOT EDIT BY HAND

namespace CTNetTypes
{
  public class CheckNameResponse : HLNetSerializableObject
  {
    public enum CheckFlags
    {
      Exists      =  0x00000001,
      Profanity      =  0x00000002
    }


    private int m_status;
    private int m_result;
    private string m_authenticationToken;

    public CheckNameResponse()
    {
      m_status = 0;
      m_result = 0;
      m_authenticationToken = null;
    }

    public bool serialize(HLNetObjectMapInterface objectMap)
    {
      if (!objectMap.serialize("status", m_status, /* isOptional */ false))
        return false;

      if (!objectMap.serialize("result", m_result, /* isOptional */ false))
        return false;

      if (!objectMap.serialize("authenticationToken", m_authenticationToken, /* isOptional */ false))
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

      if (!objectMap.deserialize("result", out m_result, /* isOptional */ false))
        return false;

      if (!objectMap.deserialize("authenticationToken", out m_authenticationToken, /* isOptional */ false))
        return false;

      return true;
    }

    public static CheckNameResponse fromObject(HLNetObjectMapInterface objectMap)
    {
      CheckNameResponse checkNameResponse = new CheckNameResponse();

      if (!checkNameResponse.deserialize(objectMap))
        return null;

      return checkNameResponse;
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

    public int Result
    {
      get 
      { 
        return m_result; 
      }

      set
      {
        m_result = value; 
      }
    }

    public string AuthenticationToken
    {
      get 
      { 
        return m_authenticationToken; 
      }

      set
      {
        m_authenticationToken = value; 
      }
    }

    #endregion
  }
}


/* end of generated code */
