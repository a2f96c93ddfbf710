/*
 * Returns the extra combo window a sprite grants. Durable sprites use the factor for their current
 * level, or for the next level when nextLevel is set, and consumables use a single factor. A null
 * instance or any other sprite type grants 0.
 */
using SonicDash.Constants;
using SonicDash.Sprites;
using System;
using UnityEngine;
namespace SonicDash.SpriteBehaviour {
    public class ComboWindowBehaviour : SpriteBehaviour {
        [SerializeField]
        private SpriteBehaviourValuesFloat     m_behaviourValues;

        public float                    GetExtraDuration(SpriteInstance instance, bool nextLevel = false) {
            if (instance != null) {
                // The cast assumes every durable-type instance is a DurableSpriteInstance; any
                // other instance makes it throw InvalidCastException.
                if (instance.Parent.Type == SpriteDefines.SpriteType.Durable) {
                    if (nextLevel) {
                        return m_behaviourValues.GetDurableLevelFactor(((DurableSpriteInstance)instance).GetNextLevel());
                    } else {
                        return m_behaviourValues.GetDurableLevelFactor(((DurableSpriteInstance)instance).GetLevel());

                    }
                } else if (instance.Parent.Type == SpriteDefines.SpriteType.Consumable) {
                    return m_behaviourValues.GetConsumableFactor();
                }

            }
            return 0.0f;
        }
    }
}
