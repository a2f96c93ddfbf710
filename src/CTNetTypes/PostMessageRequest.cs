/*
 * Wraps a MessageItem with the build type, the player's full name and a long marker for the
 * PostMessage.hl call, written under the keys buildType, playerFullName, marker and message.
 */
namespace CTNetTypes
{
	public class PostMessageRequest : HLNetSerializableObject
	{
		private string m_buildType;
		private string m_playerFullName;
		private long m_marker;
		private MessageItem m_message;

		public string BuildType { get { return m_buildType; } set { m_buildType = value; } }
		public string PlayerFullName { get { return m_playerFullName; } set { m_playerFullName = value; } }
		public long Marker { get { return m_marker; } set { m_marker = value; } }
		public MessageItem Message { get { return m_message; } set { m_message = value; } }

		public PostMessageRequest ()
		{
			m_buildType = null;
			m_playerFullName = null;
			m_marker = 0;
			m_message = null;
		}

		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			// buildType is the only key passed true, in both serialize and deserialize.
			if(!objectMap.serialize("buildType", m_buildType, true)){ return false; }
			if(!objectMap.serialize("playerFullName", m_playerFullName, false)){ return false; }
			if(!objectMap.serialize("marker", m_marker, false)){ return false; }
			// The nested MessageItem goes through the generic serialize overload, so its own
			// fields are written by MessageItem rather than here. A null Message is handed over as
			// it is.
			if(!objectMap.serialize<MessageItem>("message", m_message, false)){ return false; }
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
			if(!objectMap.deserialize("buildType", out m_buildType, true)){ return false; }
			if(!objectMap.deserialize("playerFullName", out m_playerFullName, false)){ return false; }
			if(!objectMap.deserialize("marker", out m_marker, false)){ return false; }
			if(!objectMap.deserialize<MessageItem>("message", out m_message, false)){ return false; }
			return true;
		}

		/// <summary>
		/// Either every key, the nested message included, reads and a new object is returned, or
		/// the result is null.
		/// </summary>
		public static PostMessageRequest fromObject(HLNetObjectMapInterface objectMap)
		{
			PostMessageRequest serializableObject = new PostMessageRequest();
			if(!serializableObject.deserialize(objectMap))
			{
				return null;
			}
			return serializableObject;
		}
	}
}
