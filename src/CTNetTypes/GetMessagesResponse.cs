/*
 * Holds a messages reply, which is a status, an array of MessageItem and an authentication token,
 * and converts it to and from an HLNetObjectMap. CTNetGetMessages builds it with fromObject when
 * the server reports success and passes it to its callback as the value. serialize and deserialize
 * handle the three keys in the same order and fail at the first key that does not convert.
 */
using CTNetTypes;

namespace CTNetTypes {
	public class GetMessagesResponse : HLNetSerializableObject {
		private	int	m_status;
		private	MessageItem[]	m_messages;
		private	string	m_authenticationToken;
		

		public GetMessagesResponse() {
			m_status = (int)0;
			m_messages = null;
			m_authenticationToken = null;
		}


		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("status", m_status, false)) {
				return false;
			}
			if(!objectMap.serialize<MessageItem>("messages", m_messages, false)) {
				return false;
			}
			if(!objectMap.serialize("authenticationToken", m_authenticationToken, false)) {
				return false;
			}
		return true;
		}


		public HLNetObjectMap toObject() {
			HLNetObjectMap objectMap = new HLNetObjectMap();
			if(serialize(objectMap) == false) return null;
			return objectMap;
		}


		public bool deserialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.deserialize("status", out m_status, false)) {
				return false;
			}
			// The generic overload reads the whole MessageItem array under a single key.
			if(!objectMap.deserialize<MessageItem>("messages", out m_messages, false)) {
				return false;
			}
			if(!objectMap.deserialize("authenticationToken", out m_authenticationToken, false)) {
				return false;
			}
		return true;
		}


		public static GetMessagesResponse fromObject(HLNetObjectMapInterface objectMap) {
			GetMessagesResponse sd = new GetMessagesResponse();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public int Status {
			get{ return m_status; }
			set{ m_status = value; }
		}

		public MessageItem[] Messages {
			get{ return m_messages; }
			set{ m_messages = value; }
		}

		/// <summary>
		/// CTNetGetMessages does not copy this token into CTNet; a caller that needs it must read
		/// it from here.
		/// </summary>
		public string AuthenticationToken {
			get{ return m_authenticationToken; }
			set{ m_authenticationToken = value; }
		}
	}
}
