/*
 * Looks up the ring-banking factor for a sprite. Durable sprites read the value table at their
 * current level, or their next level when nextLevel is set. Consumables read a single consumable
 * factor. A null instance or any other type yields 0.
 */
using SonicDash.Sprites;
using SonicDash.Constants;
using UnityEngine;

namespace SonicDash.SpriteBehaviour
{
    public class BankDroppedRingsBehaviour : SpriteBehaviour
    {
        /** 
         * This is is the amount of rings to be banked at upgrade level of 1 
         * with index 0 being level 0, etc.
         * 
        */
        [SerializeField]
        private SpriteBehaviourValuesFloat m_behaviourValues;

        public float GetMultiplier(SpriteInstance instance, bool nextLevel = false)
        {
            if (instance != null)
            {
                if (instance.Parent.Type == SpriteDefines.SpriteType.Durable)
                {
                    // nextLevel lets callers preview the value after an upgrade. The cast requires
                    // every durable-typed sprite to be a DurableSpriteInstance; otherwise it
                    // throws.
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
