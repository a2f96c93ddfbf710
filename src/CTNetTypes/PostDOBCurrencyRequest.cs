/*
 * Carries three long values, a date of birth and the start and end of a currency period, under the
 * keys dateOfBirth, dateCurrencyStart and dateCurrencyEnd. CTNetPostDOBCurrency.send calls
 * toObject and reports CTE_FAILED_TO_CONVERT_REQUEST_OBJECT when it returns null.
 */
namespace CTNetTypes
{
	public class PostDOBCurrencyRequest : HLNetSerializableObject
	{
		private long m_dateOfBirth;
		private long m_dateCurrencyStart;
		private long m_dateCurrencyEnd;

		public long DateOfBirth { get { return m_dateOfBirth; } set { m_dateOfBirth = value; } }
		public long DateCurrencyStart { get { return m_dateCurrencyStart; } set { m_dateCurrencyStart = value; } }
		public long DateCurrencyEnd { get { return m_dateCurrencyEnd; } set { m_dateCurrencyEnd = value; } }

		/// <summary>
		/// Nothing ties the three values together; a start after the end, or all three left at 0,
		/// is sent as given.
		/// </summary>
		public PostDOBCurrencyRequest ()
		{
			m_dateOfBirth = 0;
			m_dateCurrencyStart = 0;
			m_dateCurrencyEnd = 0;
		}

		/// <summary>
		/// Stops at the first rejected key, so a failure on dateCurrencyEnd still leaves the two
		/// earlier keys in the map. toObject throws that map away.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if(!objectMap.serialize("dateOfBirth", m_dateOfBirth, false)){ return false; }
			if(!objectMap.serialize("dateCurrencyStart", m_dateCurrencyStart, false)){ return false; }
			if(!objectMap.serialize("dateCurrencyEnd", m_dateCurrencyEnd, false)){ return false; }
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
			if(!objectMap.deserialize("dateOfBirth", out m_dateOfBirth, false)){ return false; }
			if(!objectMap.deserialize("dateCurrencyStart", out m_dateCurrencyStart, false)){ return false; }
			if(!objectMap.deserialize("dateCurrencyEnd", out m_dateCurrencyEnd, false)){ return false; }
			return true;
		}

		public static PostDOBCurrencyRequest fromObject(HLNetObjectMapInterface objectMap)
		{
			PostDOBCurrencyRequest serializableObject = new PostDOBCurrencyRequest();
			if(!serializableObject.deserialize(objectMap))
			{
				return null;
			}
			return serializableObject;
		}
	}
}
