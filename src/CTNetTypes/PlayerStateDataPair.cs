/*
 * Holds one string key and one string value and converts them to and from an object map under the
 * names "k" and "v". toObject and fromObject wrap serialize and deserialize, and return null
 * whenever a field step fails.
 */
namespace CTNetTypes
{
	public class PlayerStateDataPair : HLNetSerializableObject
	{
		private string m_k;
		private string m_v;

		public PlayerStateDataPair ()
		{
			m_k = null;
			m_v = null;
		}

		/// <summary>
		/// Writes "k" before "v" and stops at the first field the map rejects.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize("k", m_k, false))
			{
				return false;
			}
			if (!objectMap.serialize("v", m_v, false))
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
			// The out parameter overwrites m_k even when the read fails, so a failed call can
			// leave this instance half-changed; fromObject discards it instead.
			if (!objectMap.deserialize("k", out m_k, false))
			{
				return false;
			}
			if (!objectMap.deserialize("v", out m_v, false))
			{
				return false;
			}
			return true;
		}

		public static PlayerStateDataPair fromObject(HLNetObjectMapInterface objectMap)
		{
			PlayerStateDataPair data = new PlayerStateDataPair();
			if (!data.deserialize(objectMap))
			{
				return null;
			}
			return data;
		}
		
		public string K {
			get {
				return m_k;
			}
			set {
				m_k = value;
			}
		}
		
		public string V {
			get {
				return m_v;
			}
			set {
				m_v = value;
			}
		}
	}

}
