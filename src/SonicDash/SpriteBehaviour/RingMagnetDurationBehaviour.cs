using SonicDash.Constants;
using SonicDash.Sprites;
using UnityEngine;

namespace SonicDash.SpriteBehaviour
{
    public class RingMagnetDurationBehaviour : SpriteBehaviour
    {
        /** 
         * This is the amount the duration of the ring magnet should be increased by. 
         * 
         * For non upgraded Ring Magnet length is 5, due to this, we want the max effective upgraded 
         * length to be 10 seconds so we can define the following array of values indexed from 0 (level 0)
         * 
         * { 1, 2, 3, 4, 5}
         * 
        */
        [SerializeField]
        private SpriteBehaviourValuesFloat m_behaviourValues;

        #region General Methods

        /// <summary>
        /// Extra duration for this instance: the level factor for durables (the next level's when
        /// nextLevel is set), the fixed consumable factor otherwise, and 0 for null or other types.
        /// </summary>
        public float GetExtraDuration(SpriteInstance instance, bool nextLevel = false)
        {
            if (instance != null)
            {
                if (instance.Parent.Type == SpriteDefines.SpriteType.Durable)
                {
                    if(nextLevel)
                        return m_behaviourValues.GetDurableLevelFactor(((DurableSpriteInstance)instance).GetNextLevel());

                    return m_behaviourValues.GetDurableLevelFactor(((DurableSpriteInstance)instance).GetLevel());
                }
                else if(instance.Parent.Type == SpriteDefines.SpriteType.Consumable)
                {
                    return m_behaviourValues.GetConsumableFactor();
                }
            }

            return 0.0f;
        }

        #endregion
    }
}
