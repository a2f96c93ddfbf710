/*
 * Returns a sprite's duration factor. Durable sprites use the value table at their current level,
 * or their next level when nextLevel is set. Consumables use the fixed consumable factor. Any
 * other type, or a null instance, gives 0.
 */
using SonicDash.Constants;
using SonicDash.Sprites;
using UnityEngine;

namespace SonicDash.SpriteBehaviour
{
    public class TwoTimesMultiplierDurationBehaviour : SpriteBehaviour
    {
        [SerializeField]
        private SpriteBehaviourValuesFloat m_behaviourValues;

        public float GetDurationFactor(SpriteInstance instance, bool nextLevel = false)
        {
            if (instance != null)
            {
                if (instance.Parent.Type == SpriteDefines.SpriteType.Durable)
                {
                    // The cast assumes every durable-typed sprite is a DurableSpriteInstance. Any
                    // other class here throws InvalidCastException.
                    if(nextLevel)
                        return m_behaviourValues.GetDurableLevelFactor(((DurableSpriteInstance)instance).GetNextLevel());

                    return m_behaviourValues.GetDurableLevelFactor(((DurableSpriteInstance)instance).GetLevel());
                }
                else if (instance.Parent.Type == SpriteDefines.SpriteType.Consumable)
                {
                    return m_behaviourValues.GetConsumableFactor();
                }
            }

            return 0.0f;
        }
    }
}
