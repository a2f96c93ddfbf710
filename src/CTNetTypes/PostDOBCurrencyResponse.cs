/*
 * Holds the reply to a PostDOBCurrency call: the server status and a new authentication token,
 * read from the keys status and authenticationToken.
 */
namespace CTNetTypes
{
	public class PostDOBCurrencyResponse : HLNetSerializableObject
	{
		/// <summary>
		/// Status repeats the value send has already checked, so on a successful send it equals
		/// CTNetStatusCode.OK.
		/// </summary>
		private int m_status;
		private string m_authenticationToken;

		public int Status { get { return m_status; } set { m_status = value; } }
		public string AuthenticationToken { get { return m_authenticationToken; } set { m_authenticationToken = value; } }

		public PostDOBCurrencyResponse ()
		{
			m_status = 0;
			m_authenticationToken = null;
		}

		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if(!objectMap.serialize("status", m_status, false)){ return false; }
			if(!objectMap.serialize("authenticationToken", m_authenticationToken, false)){ return false; }
			return true;
		}

		public HLNetObjectMap toObject()
		{
			HLNetObjectMap objectMap = new HLNetObjectMap();
			if(!this.serialize(objectMap))
			{
				return null;
			}
			return objectMap;
		}

		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if(!objectMap.deserialize("status", out m_status, false)){ return false; }
			if(!objectMap.deserialize("authenticationToken", out m_authenticationToken, false)){ return false; }
			return true;
		}

		/// <summary>
		/// Returns null unless both keys read. CTNetPostDOBCurrency.send turns that null into
		/// CTE_FAILED_TO_CONVERT_RESPONSE_OBJECT; otherwise it copies AuthenticationToken into
		/// CTNet.AuthenticationToken.
		/// </summary>
		public static PostDOBCurrencyResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			PostDOBCurrencyResponse serializableObject = new PostDOBCurrencyResponse();
			if(!serializableObject.deserialize(objectMap))
			{
				return null;
			}
			return serializableObject;
		}
	}
}
