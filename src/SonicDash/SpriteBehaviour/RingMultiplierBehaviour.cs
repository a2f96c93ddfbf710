/*
 * Supplies the ring multiplier a sprite applies, read from configured behaviour values.
 */
using System;
using UnityEngine;

using SonicDash;
using SonicDash.Sprites;
using SonicDash.Constants;

namespace SonicDash.SpriteBehaviour
{
    public class RingMultiplierBehaviour : SpriteBehaviour
    {
        [SerializeField]
        SpriteBehaviourValuesFloat m_behaviourValues;	/// The values of this behaviour

        /// <summary>
        /// Durable sprites use the factor for their current level, or for the next level when
        /// nextLevel is true. Consumables use a single factor. A null instance or any other sprite
        /// type yields 1. A Durable parent type is taken to mean the instance is a
        /// DurableSpriteInstance.
        /// </summary>
        public float GetMultiplier(SpriteInstance instance, bool nextLevel = false)
        {
            if (instance != null)
            {
                if (instance.Parent.Type == SpriteDefines.SpriteType.Durable)
                {
                    if (nextLevel)
                    {
                        return m_behaviourValues.GetDurableLevelFactor(((DurableSpriteInstance)instance).GetNextLevel());
                    }
                    else
                    {
                        return m_behaviourValues.GetDurableLevelFactor(((DurableSpriteInstance)instance).GetLevel());
                    }

                }
                else if (instance.Parent.Type == SpriteDefines.SpriteType.Consumable)
                {
                    return m_behaviourValues.GetConsumableFactor();
                }
            }

            return 1;
        }


    }
}
