/*
 * Holds an invite for the PostInvite.hl call: the invited id as a string, a long timestamp and a
 * long marker, under the keys invitedId, timestamp and marker.
 */
namespace CTNetTypes
{
	public class PostTrackInviteRequest : HLNetSerializableObject
	{
		private string m_invitedId;
		private long m_timestamp;
		private long m_marker;

		/// <summary>
		/// InvitedId is a string, so an id is sent as text even when it is numeric.
		/// </summary>
		public string InvitedId { get { return m_invitedId; } set { m_invitedId = value; } }
		public long Timestamp { get { return m_timestamp; } set { m_timestamp = value; } }
		public long Marker { get { return m_marker; } set { m_marker = value; } }

		/// <summary>
		/// Defaults of null and 0 are sent as they are if the caller sets nothing.
		/// </summary>
		public PostTrackInviteRequest ()
		{
			m_invitedId = null;
			m_timestamp = 0;
			m_marker = 0;
		}

		/// <summary>
		/// Keys go out in the order invitedId, timestamp, marker. The first rejected key returns
		/// false, and toObject drops the map.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if(!objectMap.serialize("invitedId", m_invitedId, false)){ return false; }
			if(!objectMap.serialize("timestamp", m_timestamp, false)){ return false; }
			if(!objectMap.serialize("marker", m_marker, false)){ return false; }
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
			if(!objectMap.deserialize("invitedId", out m_invitedId, false)){ return false; }
			if(!objectMap.deserialize("timestamp", out m_timestamp, false)){ return false; }
			if(!objectMap.deserialize("marker", out m_marker, false)){ return false; }
			return true;
		}

		public static PostTrackInviteRequest fromObject(HLNetObjectMapInterface objectMap)
		{
			PostTrackInviteRequest serializableObject = new PostTrackInviteRequest();
			if(!serializableObject.deserialize(objectMap))
			{
				return null;
			}
			return serializableObject;
		}
	}
}
