/*
 * Returns the dash bar fill multiplier for a sprite, taken from its durable level (current, or
 * next when nextLevel is set) or from a consumable factor. A null instance or any other sprite
 * type yields 1, which leaves the multiplied value unchanged.
 */
using SonicDash.Constants;
using SonicDash.Sprites;
using UnityEngine;
namespace SonicDash.SpriteBehaviour {
    public class DashBarFillBehaviour : SpriteBehaviour {
        [SerializeField]
        private SpriteBehaviourValuesFloat     m_behaviourValues;

        public float                    GetFillMultiplier(SpriteInstance instance, bool nextLevel = false) {
            if (instance != null) {
                if (instance.Parent.Type == SpriteDefines.SpriteType.Durable) {
                    // nextLevel reads the factor one level above the current one, i.e. the value
                    // the sprite would have after levelling up.
                    if (nextLevel) {
                        return m_behaviourValues.GetDurableLevelFactor(((DurableSpriteInstance)instance).GetNextLevel());
                    } else {
                        return m_behaviourValues.GetDurableLevelFactor(((DurableSpriteInstance)instance).GetLevel());
                    }
                } else if (instance.Parent.Type == SpriteDefines.SpriteType.Consumable) {
                    return m_behaviourValues.GetConsumableFactor();
                }
            }
            return 1.0f;
        }
    }
}
