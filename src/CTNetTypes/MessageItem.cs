/*
 * Carries one inbox message's ten fields to and from a JSON object map. serialize writes each
 * field under its own key and deserialize reads them back, both in the same fixed order and both
 * stopping at the first failure. toObject and fromObject wrap these for callers and turn a failure
 * into null. Every key is required, so a map that lacks any one of them yields no message.
 */
namespace CTNetTypes {
	/// <summary>
	/// One inbox message: sent in PostMessage.hl and listed by GetMessages.hl.
	/// </summary>
	public class MessageItem : HLNetSerializableObject {
		private	long	m_messageId;
		private	long	m_senderId;
		private	long	m_recipientId;
		private	int	m_messageType;
		private	int	m_flags;
		private	string	m_caption;
		private	string	m_body;
		private	string	m_giftProductId;
		private	int	m_giftQuantity;
		private	int	m_eventId;


		/// <summary>
		/// Writes all ten keys as required. With HLNetObjectMap a required write never fails, so a
		/// null caption, body or gift product id is written as JSON null rather than left out.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("messageId", m_messageId, false)) {
				return false;
			}
			if(!objectMap.serialize("senderId", m_senderId, false)) {
				return false;
			}
			if(!objectMap.serialize("recipientId", m_recipientId, false)) {
				return false;
			}
			if(!objectMap.serialize("messageType", m_messageType, false)) {
				return false;
			}
			if(!objectMap.serialize("flags", m_flags, false)) {
				return false;
			}
			if(!objectMap.serialize("caption", m_caption, false)) {
				return false;
			}
			if(!objectMap.serialize("body", m_body, false)) {
				return false;
			}
			if(!objectMap.serialize("giftProductId", m_giftProductId, false)) {
				return false;
			}
			if(!objectMap.serialize("giftQuantity", m_giftQuantity, false)) {
				return false;
			}
			if(!objectMap.serialize("eventId", m_eventId, false)) {
				return false;
			}
			return true;
		}


		public HLNetObjectMap toObject() {
			HLNetObjectMap objectMap = new HLNetObjectMap();
			// A failed write gives null, not a partly filled map.
			if(serialize(objectMap) == false) return null;
			return objectMap;
		}


		/// <summary>
		/// The method stops at the first failed read. With HLNetObjectMap the field that failed is
		/// set to its default, fields before it keep what was read, and fields after it are
		/// untouched.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap) {
			// The numeric fields are value types, so a key holding JSON null fails their reads. A
			// null in one of the string fields below reads successfully as null.
			if(!objectMap.deserialize("messageId", out m_messageId, false)) {
				return false;
			}
			if(!objectMap.deserialize("senderId", out m_senderId, false)) {
				return false;
			}
			if(!objectMap.deserialize("recipientId", out m_recipientId, false)) {
				return false;
			}
			if(!objectMap.deserialize("messageType", out m_messageType, false)) {
				return false;
			}
			if(!objectMap.deserialize("flags", out m_flags, false)) {
				return false;
			}
			if(!objectMap.deserialize("caption", out m_caption, false)) {
				return false;
			}
			if(!objectMap.deserialize("body", out m_body, false)) {
				return false;
			}
			if(!objectMap.deserialize("giftProductId", out m_giftProductId, false)) {
				return false;
			}
			if(!objectMap.deserialize("giftQuantity", out m_giftQuantity, false)) {
				return false;
			}
			if(!objectMap.deserialize("eventId", out m_eventId, false)) {
				return false;
			}
			return true;
		}


		public static MessageItem fromObject(HLNetObjectMapInterface objectMap) {
			// A fresh instance is used so that a half-filled result from a failed deserialize is
			// dropped and the caller sees only null.
			MessageItem sd = new MessageItem();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public long MessageId {
			get{ return m_messageId; }
			set{ m_messageId = value; }
		}

		public long SenderId {
			get{ return m_senderId; }
			set{ m_senderId = value; }
		}

		public long RecipientId {
			get{ return m_recipientId; }
			set{ m_recipientId = value; }
		}

		public int MessageType {
			get{ return m_messageType; }
			set{ m_messageType = value; }
		}

		public int Flags {
			get{ return m_flags; }
			set{ m_flags = value; }
		}

		public string Caption {
			get{ return m_caption; }
			set{ m_caption = value; }
		}

		public string Body {
			get{ return m_body; }
			set{ m_body = value; }
		}

		public string GiftProductId {
			get{ return m_giftProductId; }
			set{ m_giftProductId = value; }
		}

		public int GiftQuantity {
			get{ return m_giftQuantity; }
			set{ m_giftQuantity = value; }
		}

		public int EventId {
			get{ return m_eventId; }
			set{ m_eventId = value; }
		}
	}
}
