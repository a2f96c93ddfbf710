/*
 * Holds the reply to the first login request, which is a status, a version and the hshake value,
 * and converts it to and from an HLNetObjectMap. CTNetLogin reads it through fromObject and uses
 * only Hshake, which it turns into the salted value sent with the login. Keys are read and written
 * in a fixed order, and the first failure fails the whole conversion.
 */
using CTNetTypes;

namespace CTNetTypes {
	public class FirstResponse : HLNetSerializableObject {
		private	int	m_status;
		private	int	m_version;
		private	long	m_hshake;

		
		public FirstResponse() {
			m_status = (int)0;
			m_version = (int)0;
			m_hshake = (long)0;
		}


		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("status", m_status, false)) {
				return false;
			}
			if(!objectMap.serialize("version", m_version, false)) {
				return false;
			}
			if(!objectMap.serialize("hshake", m_hshake, false)) {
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
			if(!objectMap.deserialize("version", out m_version, false)) {
				return false;
			}
			if(!objectMap.deserialize("hshake", out m_hshake, false)) {
				return false;
			}
		return true;
		}


		/// <summary>
		/// Returns null when any of the three keys fails to read; CTNetLogin reports that as a
		/// response serialize error.
		/// </summary>
		public static FirstResponse fromObject(HLNetObjectMapInterface objectMap) {
			FirstResponse sd = new FirstResponse();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public int Status {
			get{ return m_status; }
			set{ m_status = value; }
		}


		public int Version {
			get{ return m_version; }
			set{ m_version = value; }
		}


		/// <summary>
		/// Read as a long; CTNetLogin divides it by 13, salts it and sends it back as
		/// LoginRequest.Hshake.
		/// </summary>
		public long Hshake {
			get{ return m_hshake; }
			set{ m_hshake = value; }
		}

	}
}
