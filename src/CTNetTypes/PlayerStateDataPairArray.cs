/*
 * Wraps an array of key/value pairs so that it travels through an object map as the single field
 * "playerStateData". toObject and fromObject return null instead of a partial result when
 * serialize or deserialize fails.
 */
namespace CTNetTypes
{
	public class PlayerStateDataPairArray : HLNetSerializableObject
	{
		private PlayerStateDataPair[] m_playerStateData;

		public PlayerStateDataPairArray ()
		{
			m_playerStateData = null;
		}

		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			// This field passes true as the third argument, unlike the pair's own fields, which
			// pass false. The transaction's three sub-object fields also pass true.
			if (!objectMap.serialize("playerStateData", m_playerStateData, true))
			{
				return false;
			}
			return true;
		}
		
		public HLNetObjectMap toObject() 
		{
			HLNetObjectMap objectMap = new HLNetObjectMap();
			if (!serialize(objectMap))
			{
				return null;
			}
			return objectMap;
		}
		
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize("playerStateData", out m_playerStateData, true))
			{
				return false;
			}
			return true;
		}



		public static PlayerStateDataPairArray fromObject(HLNetObjectMapInterface objectMap)
		{
			PlayerStateDataPairArray data = new PlayerStateDataPairArray();
			if (!data.deserialize(objectMap))
			{
				return null;
			}
			return data;
		}
		
		
		public PlayerStateDataPair[] PlayerStateData {
			get {
				return m_playerStateData;
			}
			set {
				m_playerStateData = value;
			}
		}
	}

}
