/*
 * Supplies the effect description strings for sprites: one for consumables and one per durable
 * level.
 */
using Lorsalio;
using UnityEngine;
using SonicDash;
using SonicDash.Constants;
using Lorsalio.Localisation;
using SonicDash.Player;

using SonicDash.Utils;

namespace SonicDash.Sprites
{
	public class SpriteUIData : MonoBehaviour
	{
		[SerializeField]
		string m_consumableEffectString;

		[SerializeField]
		string[] m_durableEffectStrings = new string[ EnumUtilities.GetCount<DurableSprite.Level>() - 1 ];

		public string GetDurableEffectString( DurableSprite.Level level )
		{
			// A level past the end of the array returns an empty string instead of throwing. By
			// default the array has one slot fewer than there are Level values.
			if ( (int) level < m_durableEffectStrings.Length )
				return m_durableEffectStrings[ (int) level ];
			return string.Empty;
		}

		public string GetConsumableEffectString()
		{
			return m_consumableEffectString;
		}
	}
}
