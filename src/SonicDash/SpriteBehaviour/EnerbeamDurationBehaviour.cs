/*
 * Reports the extra Enerbeam duration a sprite instance grants, read from serialized values: a
 * durable sprite by its current or next level, a consumable by a single factor, anything else as
 * 0.
 */
using SonicDash.Constants;
using SonicDash.Sprites;
using UnityEngine;

namespace SonicDash.SpriteBehaviour
{
    // Handles calculation of the duration for the EnerBeam powerup
    // Written so that all behaviours can share it
    public class EnerbeamDurationBehaviour : SpriteBehaviour
    {
        [SerializeField]
        private SpriteBehaviourValuesInt m_behaviourValues;

        public int GetExtraDuration(SpriteInstance instance, bool nextLevel = false)
        {
            if (instance != null)
            {
                switch (instance.Parent.Type)
                {
                    case SpriteDefines.SpriteType.Durable:
                    {
                        // nextLevel looks the durable instance up at GetNextLevel() instead of
                        // GetLevel().
                        if (nextLevel)
                        {
                            return (m_behaviourValues.GetDurableLevelFactor((instance as DurableSpriteInstance).GetNextLevel()));
                        }
                        else
                        {
                            return (m_behaviourValues.GetDurableLevelFactor((instance as DurableSpriteInstance).GetLevel()));
                        }
                    }

                    case SpriteDefines.SpriteType.Consumable:
                        return (m_behaviourValues.GetConsumableFactor());
                }
            }
    
            // A null instance or any other sprite type grants no extra duration.
            return(0);
        }
    }
}
