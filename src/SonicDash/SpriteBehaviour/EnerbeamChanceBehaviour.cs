/*
 * Returns the extra enerbeam chance a sprite grants, from int-based behaviour values. Durable
 * sprites use their current level, or their next level when nextLevel is set, and consumables use
 * one fixed factor. Null or other types give 0.
 */
using UnityEngine;

using SonicDash.Sprites;
using SonicDash.Constants;

namespace SonicDash.SpriteBehaviour
{

public class EnerbeamChanceBehaviour : SpriteBehaviour
{
	[SerializeField]
	private SpriteBehaviourValuesInt m_behaviourValues;

	public float GetExtraChance(SpriteInstance instance, bool nextLevel = false)
	{
		if(instance != null)
		{
			if( instance.Parent.Type == SpriteDefines.SpriteType.Durable )
			{
				if( nextLevel )
				{
					// Durable sprites are cast to DurableSpriteInstance, so that type is required
					// here.
					return m_behaviourValues.GetDurableLevelFactor( ((DurableSpriteInstance)instance).GetNextLevel() );
				}
				return m_behaviourValues.GetDurableLevelFactor( ((DurableSpriteInstance)instance).GetLevel() );
			}
			else if( instance.Parent.Type == SpriteDefines.SpriteType.Consumable )
			{
				return m_behaviourValues.GetConsumableFactor();
			}
		}

		return 0;
	}
}

}
