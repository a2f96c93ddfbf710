/*
 * Gives the extra ring-magnet chance for a sprite. A durable sprite is looked up by its level, or
 * by its next level when nextLevel is true; a consumable uses a single factor. A null instance or
 * any other type returns 0.
 */
using UnityEngine;

using SonicDash.Sprites;
using SonicDash.Constants;

namespace SonicDash.SpriteBehaviour
{

public class RingMagnetChanceBehaviour : SpriteBehaviour
{
	[SerializeField]
	private SpriteBehaviourValuesFloat	m_behaviourValues;

	public float GetExtraChance(SpriteInstance instance, bool nextLevel = false)
	{
		if(instance != null)
		{
			if( instance.Parent.Type == SpriteDefines.SpriteType.Durable )
			{
				if( nextLevel )
				{
					// A durable parent type implies a DurableSpriteInstance; the cast fails
					// otherwise.
					return m_behaviourValues.GetDurableLevelFactor( ((DurableSpriteInstance)instance).GetNextLevel() );
				}
				return m_behaviourValues.GetDurableLevelFactor( ((DurableSpriteInstance)instance).GetLevel() );
			}
			else if( instance.Parent.Type == SpriteDefines.SpriteType.Consumable )
			{
				return m_behaviourValues.GetConsumableFactor();
			}
		}

		return 0.0f;
	}
}

}
