using SonicDash.Constants;
using SonicDash.Sprites;
using UnityEngine;

namespace SonicDash.SpriteBehaviour
{
    public class ShieldDurationBehaviour : SpriteBehaviour
    {
        /** 
         * This is is the amount the duration of the shield should be increased by. 
         *  
         * For non upgraded shield length is 5, due to this, we want the max effective upgraded 
         * length to be 10 seconds so we can define the following array of values indexed from 0 (level 0)
         * 
         * { 1, 2, 3, 4, 5}
         * 
        */
        [SerializeField]
        private SpriteBehaviourValuesFloat m_behaviourValues;

        /// <summary>
        /// Durables give their current or next level factor and consumables a fixed factor. A null
        /// instance or any other type adds 0 to the shield duration.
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
                else if (instance.Parent.Type == SpriteDefines.SpriteType.Consumable)
                {
                    return m_behaviourValues.GetConsumableFactor();
                }
            }

            return 0.0f;
        }
    }
}
