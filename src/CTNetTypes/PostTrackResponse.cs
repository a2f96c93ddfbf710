/*
 * Holds the reply used by both the PostException.hl and PostInvite.hl calls: a status, a long
 * track id and the next authentication token, under the keys status, trackId and
 * authenticationToken.
 */
namespace CTNetTypes
{
	public class PostTrackResponse : HLNetSerializableObject
	{
		private int m_status;
		private long m_trackId;
		private string m_authenticationToken;

		public int Status { get { return m_status; } set { m_status = value; } }
		/// <summary>
		/// TrackId reaches the callback only as part of the object; the sends read just the token
		/// from it.
		/// </summary>
		public long TrackId { get { return m_trackId; } set { m_trackId = value; } }
		public string AuthenticationToken { get { return m_authenticationToken; } set { m_authenticationToken = value; } }

		public PostTrackResponse ()
		{
			m_status = 0;
			m_trackId = 0;
			m_authenticationToken = null;
		}

		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if(!objectMap.serialize("status", m_status, false)){ return false; }
			if(!objectMap.serialize("trackId", m_trackId, false)){ return false; }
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
			if(!objectMap.deserialize("trackId", out m_trackId, false)){ return false; }
			if(!objectMap.deserialize("authenticationToken", out m_authenticationToken, false)){ return false; }
			return true;
		}

		/// <summary>
		/// A null result makes either send report CTE_FAILED_TO_CONVERT_RESPONSE_OBJECT. For a
		/// non-null result, the send copies AuthenticationToken into CTNet.AuthenticationToken.
		/// </summary>
		public static PostTrackResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			PostTrackResponse serializableObject = new PostTrackResponse();
			if(!serializableObject.deserialize(objectMap))
			{
				return null;
			}
			return serializableObject;
		}
	}
}
