/*
 * Returns the extra dash duration a sprite grants: durable sprites by their current or next level,
 * consumables by a fixed factor. A null instance or any other sprite type adds 0, so the duration
 * is unchanged.
 */
using SonicDash.Constants;
using SonicDash.Sprites;
using UnityEngine;
namespace SonicDash.SpriteBehaviour {
    public class DashDurationBehaviour : SpriteBehaviour {
        [SerializeField]
        private SpriteBehaviourValuesFloat     m_behaviourValues;

        public float                    GetExtraDuration(SpriteInstance instance, bool nextLevel = false) {
            if (instance != null) {
                // Uses the same branching as the other sprite behaviours; only the fallback
                // differs, 0 here versus 1 for the fill multiplier.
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
