/*
 * Converts a reward definition to and from an HLNetObjectMap under threshold, productId and
 * quantity. EventDef carries arrays of these and passes them through the generic array overload.
 * toObject and fromObject return null when any key fails.
 */
namespace CTNetTypes {
	/// <summary>
	/// One reward of an event: the score or rank it needs and the product given.
	/// </summary>
	public class EventRewardDef : HLNetSerializableObject {
		private	int	m_threshold;
		private	string	m_productId;
		private	int	m_quantity;


		/// <summary>
		/// Stops at the first key the map rejects and returns false, so keys before it may already
		/// be in the map.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap) {
			if(!objectMap.serialize("threshold", m_threshold, false)) {
				return false;
			}
			if(!objectMap.serialize("productId", m_productId, false)) {
				return false;
			}
			if(!objectMap.serialize("quantity", m_quantity, false)) {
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
			if(!objectMap.deserialize("threshold", out m_threshold, false)) {
				return false;
			}
			if(!objectMap.deserialize("productId", out m_productId, false)) {
				return false;
			}
			if(!objectMap.deserialize("quantity", out m_quantity, false)) {
				return false;
			}
			return true;
		}


		/// <summary>
		/// Returns null instead of a partly read reward, so a caller building a list must test each
		/// result.
		/// </summary>
		public static EventRewardDef fromObject(HLNetObjectMapInterface objectMap) {
			EventRewardDef sd = new EventRewardDef();
			if(!sd.deserialize(objectMap)) {
				return null;
			}
			return sd;
		}


		public int Threshold {
			get{ return m_threshold; }
			set{ m_threshold = value; }
		}

		public string ProductId {
			get{ return m_productId; }
			set{ m_productId = value; }
		}

		public int Quantity {
			get{ return m_quantity; }
			set{ m_quantity = value; }
		}
	}
}
