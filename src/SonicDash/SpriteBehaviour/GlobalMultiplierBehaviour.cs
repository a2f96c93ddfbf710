using UnityEngine;

using SonicDash.Sprites;
using SonicDash.Constants;

namespace SonicDash.SpriteBehaviour
{
    /// <summary>
    /// A sprite behaviour that adds to the player's global score multiplier while equipped.
    /// </summary>
    public class GlobalMultiplierBehaviour : SpriteBehaviour
    {
        [SerializeField]
        SpriteBehaviourValuesFloat m_behaviourValues;	/// The values of this behaviour

        /// <summary>
        /// The extra multiplier for a sprite: by level for durables, flat for consumables, and 0
        /// for none.
        /// </summary>
        public float GetExtraMultiplier(SpriteInstance instance)
        {
            if (instance != null)
            {
                if (instance.Parent.Type == SpriteDefines.SpriteType.Durable)
                {
                    return m_behaviourValues.GetDurableLevelFactor(((DurableSpriteInstance)instance).GetLevel());
                }
                else if (instance.Parent.Type == SpriteDefines.SpriteType.Consumable)
                {
                    return m_behaviourValues.GetConsumableFactor();
                }
            }

            return 0;
        }
    }
}
