/*
 * Holds serialized references to the idle and active particle effects for consumable sprites and
 * for each durable sprite level. Level lookups cast the level to an int index. DisableAllEffects
 * deactivates the GameObject of every effect, so each array slot and both consumable fields must
 * be assigned.
 */
using UnityEngine;

using Lorsalio;

using SonicDash;
using SonicDash.UI;
using SonicDash.Constants;
using SonicDash.Sprites;
using SonicDash.Utils;

namespace SonicDash.Sprites
{
	public class SpriteEffects : MonoBehaviour
	{
		[SerializeField]
		ParticleSystem m_consumableEffect;

		[SerializeField]
		ParticleSystem m_consumableActiveEffect;

		/// <summary>
		/// By default these arrays are one shorter than the number of Level values. With four
		/// levels, for example, there are three slots, indices 0 to 2.
		/// </summary>
		[SerializeField]
		ParticleSystem[] m_durableEffects = new ParticleSystem[ EnumUtilities.GetCount<DurableSprite.Level>() - 1 ];

		[SerializeField]
		ParticleSystem[] m_durableActiveEffects = new ParticleSystem[ EnumUtilities.GetCount<DurableSprite.Level>() - 1 ];

		public void DisableAllEffects()
		{
			foreach ( ParticleSystem ps in m_durableEffects )
			{
				ps.gameObject.SetActive( false );
			}

			foreach ( ParticleSystem ps in m_durableActiveEffects )
			{
				ps.gameObject.SetActive( false );
			}

			m_consumableEffect.gameObject.SetActive( false );
			m_consumableActiveEffect.gameObject.SetActive( false );
		}

		public ParticleSystem GetDurableEffect( DurableSprite.Level level )
		{
			return m_durableEffects[ (int) level ];
		}

		public ParticleSystem GetDurableActiveEffect( DurableSprite.Level level )
		{
			return m_durableActiveEffects[ (int) level ];
		}

		public ParticleSystem GetConsumableEffect()
		{
			return m_consumableEffect;
		}

		public ParticleSystem GetConsumableActiveEffect()
		{
			return m_consumableActiveEffect;
		}
	}
}
