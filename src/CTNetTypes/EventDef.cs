/*
 * Converts an EventDef to and from an HLNetObjectMap with one key per field, fourteen keys in all;
 * the two reward lists go through the generic array overload as EventRewardDef elements. toObject
 * and fromObject wrap serialize and deserialize on a fresh map or instance and yield null if any
 * key fails. The properties read and write the fields directly with no checks, so values such as
 * an end time before the start time are stored as given.
 */
namespace CTNetTypes {
	/// <summary>
	/// Definition of one live event: kind, state, texts, cost, times (unix seconds) and rewards.
	/// </summary>
	public class EventDef : HLNetSerializableObject {
		private	int	m_eventId;
		private	int	m_type;
		private	int	m_state;
		private	string	m_title;
		private	string	m_info;
		private	string	m_bannerImage;
		private	int	m_cost;
		private	int	m_requiredXP;
		private	string	m_requiredCharacter;
		private	string	m_scoringStat;
		private	long	m_startTimeUTC;
		private	long	m_endTimeUTC;
		private	EventRewardDef[]	m_progressRewards;
		private	EventRewardDef[]	m_rewards;


		/// <summary>
		/// Writes the keys in the same order deserialize reads them. A field added to one method
		/// and not the other is either never sent or never read back, so both lists must change
		/// together.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("eventId", m_eventId, false)) {
				return false;
			}
			if(!objectMap.serialize("type", m_type, false)) {
				return false;
			}
			if(!objectMap.serialize("state", m_state, false)) {
				return false;
			}
			if(!objectMap.serialize("title", m_title, false)) {
				return false;
			}
			if(!objectMap.serialize("info", m_info, false)) {
				return false;
			}
			if(!objectMap.serialize("bannerImage", m_bannerImage, false)) {
				return false;
			}
			if(!objectMap.serialize("cost", m_cost, false)) {
				return false;
			}
			if(!objectMap.serialize("requiredXP", m_requiredXP, false)) {
				return false;
			}
			// requiredCharacter is the only key here passed true as the last argument; deserialize
			// passes true for it as well, and the two must stay matched.
			if(!objectMap.serialize("requiredCharacter", m_requiredCharacter, true)) {
				return false;
			}
			if(!objectMap.serialize("scoringStat", m_scoringStat, false)) {
				return false;
			}
			// The times are handed to the map as the stored long values, with no conversion.
			if(!objectMap.serialize("startTimeUTC", m_startTimeUTC, false)) {
				return false;
			}
			if(!objectMap.serialize("endTimeUTC", m_endTimeUTC, false)) {
				return false;
			}
			// The reward lists come last, so a failure in either one still leaves every scalar key
			// above already written.
			if(!objectMap.serialize<EventRewardDef>("progressRewards", m_progressRewards, false)) {
				return false;
			}
			if(!objectMap.serialize<EventRewardDef>("rewards", m_rewards, false)) {
				return false;
			}
			return true;
		}


		/// <summary>
		/// Returns null rather than a half-filled map when any field fails, so callers must test
		/// the result before sending it.
		/// </summary>
		public HLNetObjectMap toObject() {
			HLNetObjectMap objectMap = new HLNetObjectMap();
			if(serialize(objectMap) == false) return null;
			return objectMap;
		}


		/// <summary>
		/// Each out argument overwrites its field even when that key fails, so a false return
		/// leaves this instance with new values up to the failing key and old ones after it.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.deserialize("eventId", out m_eventId, false)) {
				return false;
			}
			if(!objectMap.deserialize("type", out m_type, false)) {
				return false;
			}
			if(!objectMap.deserialize("state", out m_state, false)) {
				return false;
			}
			if(!objectMap.deserialize("title", out m_title, false)) {
				return false;
			}
			if(!objectMap.deserialize("info", out m_info, false)) {
				return false;
			}
			if(!objectMap.deserialize("bannerImage", out m_bannerImage, false)) {
				return false;
			}
			if(!objectMap.deserialize("cost", out m_cost, false)) {
				return false;
			}
			if(!objectMap.deserialize("requiredXP", out m_requiredXP, false)) {
				return false;
			}
			if(!objectMap.deserialize("requiredCharacter", out m_requiredCharacter, true)) {
				return false;
			}
			if(!objectMap.deserialize("scoringStat", out m_scoringStat, false)) {
				return false;
			}
			if(!objectMap.deserialize("startTimeUTC", out m_startTimeUTC, false)) {
				return false;
			}
			if(!objectMap.deserialize("endTimeUTC", out m_endTimeUTC, false)) {
				return false;
			}
			if(!objectMap.deserialize<EventRewardDef>("progressRewards", out m_progressRewards, false)) {
				return false;
			}
			if(!objectMap.deserialize<EventRewardDef>("rewards", out m_rewards, false)) {
				return false;
			}
			return true;
		}


		/// <summary>
		/// Returns only a fully read definition; any failing key gives null.
		/// </summary>
		public static EventDef fromObject(HLNetObjectMapInterface objectMap) {
			EventDef sd = new EventDef();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public int EventId {
			get{ return m_eventId; }
			set{ m_eventId = value; }
		}

		public int Type {
			get{ return m_type; }
			set{ m_type = value; }
		}

		public int State {
			get{ return m_state; }
			set{ m_state = value; }
		}

		public string Title {
			get{ return m_title; }
			set{ m_title = value; }
		}

		public string Info {
			get{ return m_info; }
			set{ m_info = value; }
		}

		public string BannerImage {
			get{ return m_bannerImage; }
			set{ m_bannerImage = value; }
		}

		public int Cost {
			get{ return m_cost; }
			set{ m_cost = value; }
		}

		public int RequiredXP {
			get{ return m_requiredXP; }
			set{ m_requiredXP = value; }
		}

		public string RequiredCharacter {
			get{ return m_requiredCharacter; }
			set{ m_requiredCharacter = value; }
		}

		public string ScoringStat {
			get{ return m_scoringStat; }
			set{ m_scoringStat = value; }
		}

		public long StartTimeUTC {
			get{ return m_startTimeUTC; }
			set{ m_startTimeUTC = value; }
		}

		public long EndTimeUTC {
			get{ return m_endTimeUTC; }
			set{ m_endTimeUTC = value; }
		}

		public EventRewardDef[] ProgressRewards {
			get{ return m_progressRewards; }
			set{ m_progressRewards = value; }
		}

		public EventRewardDef[] Rewards {
			get{ return m_rewards; }
			set{ m_rewards = value; }
		}
	}
}
