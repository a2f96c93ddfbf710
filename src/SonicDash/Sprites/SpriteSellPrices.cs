/*
 * Returns sell prices from two serialized tables, one indexed by durable level and one by
 * consumable rank.
 */
using Lorsalio;
using UnityEngine;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Player;

namespace SonicDash.Sprites
{
	public class SpriteSellPrices : MonoBehaviour
	{
		[SerializeField]
		int[] m_durableSellPrices;

		[SerializeField]
		int[] m_consumableSellPrices;

		public int GetDurableSellPrice( int level )
		{
			// An index past the end of the table falls back to the first entry, and an empty table
			// gives 0. For example, level 5 with three prices returns the price at index 0.
			if ( level < m_durableSellPrices.Length )
				return m_durableSellPrices[ level ];
			else if ( m_durableSellPrices.Length > 0 )
				return m_durableSellPrices[ 0 ];
			else
				return 0;
		}

		public int GetConsumableSellPrice( int rank )
		{
			if ( rank < m_consumableSellPrices.Length )
				return m_consumableSellPrices[ rank ];
			else if ( m_consumableSellPrices.Length > 0 )
				return m_consumableSellPrices[ 0 ];
			else
				return 0;
		}
	}
}
