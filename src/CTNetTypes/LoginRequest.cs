/*
 * Carries every field that is posted to Login.hl and converts them to and from an HLNetObjectMap.
 * CTNetLogin first uses Version and DeviceId for the First.hl query. It then sets Hshake from the
 * salted handshake and posts the JSON of toObject. serialize and deserialize handle fourteen keys
 * in the same fixed order and stop at the first failure, so toObject and fromObject give null
 * instead of a partial map or object.
 */
using CTNetTypes;

namespace CTNetTypes {
	public class LoginRequest : HLNetSerializableObject {
		/// <summary>
		/// The constructor leaves this at zero, and CTNetLogin overwrites it before the request is
		/// serialized.
		/// </summary>
		private	long	m_hshake;
		private	string	m_deviceId;
		private	string	m_deviceIdBackup;
		private	string	m_facebookId;
		private	string	m_gamecenterId;
		private	string	m_oldDeviceId;
		private	string	m_oldFacebookId;
		private	string	m_oldGamecenterId;
		private	string	m_recoveryToken;
		private	string	m_deviceOS;
		private	string	m_platform;
		private	string	m_locale;
		private	int	m_version;
		private	int	m_sessionsSince;

		
		/// <summary>
		/// Strings start as null and numbers as zero, so any field the caller leaves unset is sent
		/// with these values.
		/// </summary>
		public LoginRequest() {
			m_hshake = (long)0;
			m_deviceId = null;
			m_deviceIdBackup = null;
			m_facebookId = null;
			m_gamecenterId = null;
			m_oldDeviceId = null;
			m_oldFacebookId = null;
			m_oldGamecenterId = null;
			m_recoveryToken = null;
			m_deviceOS = null;
			m_platform = null;
			m_locale = null;
			m_version = (int)0;
			m_sessionsSince = (int)0;
		}


		/// <summary>
		/// The order of keys here matches deserialize, so each key pairs with the same field in
		/// both directions.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("hshake", m_hshake, false)) {
				return false;
			}
			if(!objectMap.serialize("deviceId", m_deviceId, false)) {
				return false;
			}
			if(!objectMap.serialize("deviceIdBackup", m_deviceIdBackup, false)) {
				return false;
			}
			// The six identity and recovery fields, from facebookId through recoveryToken, pass
			// true as the third argument while the rest pass false. deserialize uses the same flag
			// for each key, and any new field must keep the two methods in step.
			if(!objectMap.serialize("facebookId", m_facebookId, true)) {
				return false;
			}
			if(!objectMap.serialize("gamecenterId", m_gamecenterId, true)) {
				return false;
			}
			if(!objectMap.serialize("oldDeviceId", m_oldDeviceId, true)) {
				return false;
			}
			if(!objectMap.serialize("oldFacebookId", m_oldFacebookId, true)) {
				return false;
			}
			if(!objectMap.serialize("oldGamecenterId", m_oldGamecenterId, true)) {
				return false;
			}
			if(!objectMap.serialize("recoveryToken", m_recoveryToken, true)) {
				return false;
			}
			if(!objectMap.serialize("deviceOS", m_deviceOS, false)) {
				return false;
			}
			if(!objectMap.serialize("platform", m_platform, false)) {
				return false;
			}
			if(!objectMap.serialize("locale", m_locale, false)) {
				return false;
			}
			if(!objectMap.serialize("version", m_version, false)) {
				return false;
			}
			if(!objectMap.serialize("sessionsSince", m_sessionsSince, false)) {
				return false;
			}
		return true;
		}


		/// <summary>
		/// A null result is reported by CTNetLogin as a request serialize error, and the login post
		/// is not sent.
		/// </summary>
		public HLNetObjectMap toObject() {
			HLNetObjectMap objectMap = new HLNetObjectMap();
			if(serialize(objectMap) == false) return null;
			return objectMap;
		}


		/// <summary>
		/// Reads the keys in the same order and with the same flags that serialize uses, and
		/// returns false at the first key that fails.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.deserialize("hshake", out m_hshake, false)) {
				return false;
			}
			if(!objectMap.deserialize("deviceId", out m_deviceId, false)) {
				return false;
			}
			if(!objectMap.deserialize("deviceIdBackup", out m_deviceIdBackup, false)) {
				return false;
			}
			if(!objectMap.deserialize("facebookId", out m_facebookId, true)) {
				return false;
			}
			if(!objectMap.deserialize("gamecenterId", out m_gamecenterId, true)) {
				return false;
			}
			if(!objectMap.deserialize("oldDeviceId", out m_oldDeviceId, true)) {
				return false;
			}
			if(!objectMap.deserialize("oldFacebookId", out m_oldFacebookId, true)) {
				return false;
			}
			if(!objectMap.deserialize("oldGamecenterId", out m_oldGamecenterId, true)) {
				return false;
			}
			if(!objectMap.deserialize("recoveryToken", out m_recoveryToken, true)) {
				return false;
			}
			if(!objectMap.deserialize("deviceOS", out m_deviceOS, false)) {
				return false;
			}
			if(!objectMap.deserialize("platform", out m_platform, false)) {
				return false;
			}
			if(!objectMap.deserialize("locale", out m_locale, false)) {
				return false;
			}
			if(!objectMap.deserialize("version", out m_version, false)) {
				return false;
			}
			if(!objectMap.deserialize("sessionsSince", out m_sessionsSince, false)) {
				return false;
			}
		return true;
		}


		/// <summary>
		/// Returns null rather than an instance holding only some of the fields.
		/// </summary>
		public static LoginRequest fromObject(HLNetObjectMapInterface objectMap) {
			LoginRequest sd = new LoginRequest();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public long Hshake {
			get{ return m_hshake; }
			set{ m_hshake = value; }
		}


		/// <summary>
		/// CTNetLogin also appends this value to the First.hl query string, before the login body
		/// is built.
		/// </summary>
		public string DeviceId {
			get{ return m_deviceId; }
			set{ m_deviceId = value; }
		}


		public string DeviceIdBackup {
			get{ return m_deviceIdBackup; }
			set{ m_deviceIdBackup = value; }
		}


		public string FacebookId {
			get{ return m_facebookId; }
			set{ m_facebookId = value; }
		}


		public string GamecenterId {
			get{ return m_gamecenterId; }
			set{ m_gamecenterId = value; }
		}


		public string OldDeviceId {
			get{ return m_oldDeviceId; }
			set{ m_oldDeviceId = value; }
		}


		public string OldFacebookId {
			get{ return m_oldFacebookId; }
			set{ m_oldFacebookId = value; }
		}


		public string OldGamecenterId {
			get{ return m_oldGamecenterId; }
			set{ m_oldGamecenterId = value; }
		}


		public string RecoveryToken {
			get{ return m_recoveryToken; }
			set{ m_recoveryToken = value; }
		}


		public string DeviceOS {
			get{ return m_deviceOS; }
			set{ m_deviceOS = value; }
		}


		public string Platform {
			get{ return m_platform; }
			set{ m_platform = value; }
		}


		public string Locale {
			get{ return m_locale; }
			set{ m_locale = value; }
		}


		/// <summary>
		/// Sent twice during login: once in the First.hl query and once in the posted body.
		/// </summary>
		public int Version {
			get{ return m_version; }
			set{ m_version = value; }
		}


		/// <summary>
		/// A field of the same name is sent by KeepAliveRequest under the same key.
		/// </summary>
		public int SessionsSince {
			get{ return m_sessionsSince; }
			set{ m_sessionsSince = value; }
		}

	}

}
