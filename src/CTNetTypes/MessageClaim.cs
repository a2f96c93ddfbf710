using UnityEngine;

namespace CTNetTypes
{
	/** @ingroup unity_cloud_businesslogic
	* A request (from client to server) to claim a message.
	* Helps prevent message from re-appearing on the client end after it has been consumed.
	*/
	public class MessageClaim : HLNetSerializableObject
	{
		private long m_messageId;

		#region Constructor
		public MessageClaim()
		{
			m_messageId = 0;
		}
		#endregion

		#region Methods
		
		/// <summary>
		/// Returns false if the map rejects the field; toObject then yields null.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize("messageId", m_messageId, false)) { return false; }
			return true;
		}
		
		public HLNetObjectMap toObject()
		{
			HLNetObjectMap objectMap = new HLNetObjectMap();
			if (!this.serialize(objectMap))
			{ 
				return null; 
			}
			return objectMap;
		}
	
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			// A map without messageId fails, and fromObject returns null instead of a claim with
			// ID 0.
			if (!objectMap.deserialize("messageId", out m_messageId, false)) { return false; }
			return true;
		}
	
		public static MessageClaim fromObject(HLNetObjectMapInterface objectMap)
		{
			MessageClaim obj = new MessageClaim();
			if (!obj.deserialize(objectMap))
			{ 
				return null; 
			}
			return obj;
		}
		
		#endregion

		#region Properties
		/** The unique identifier of the message being claimed.		
		*/
		public long MessageId
		{
			get { return m_messageId; }
			set { m_messageId = value; }
		}
		#endregion

	}
}
