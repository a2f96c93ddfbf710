/*
 * Picks the score multiplier from a per-level table, using the saved upgrade level of the
 * character in AffectsCharacterType. The current and next multipliers come from the same table,
 * clamped at its ends.
 */
using UnityEngine;
namespace SonicDash.Gameplay {
    /// <summary>
    /// A character's upgradable ability: one multiplier per upgrade level on a score criterion.
    /// The level is the character's saved upgrade level.
    /// </summary>
    public class ScoreMultiplier : BonusAbilityObject {
        [SerializeField]
        private Scoring.ScoreCriteria   m_affectsScoreModifier;
        [SerializeField]
        private float[]                 m_multipliers = { 1.0f };
        [SerializeField]
        private bool                    m_onlyActiveDuringDash = false;
        [SerializeField]
        private string                  m_abilityMultiplierStringID = string.Empty;

        public Scoring.ScoreCriteria    AffectsScoreModifier {
            get { return m_affectsScoreModifier; }
        }

        public bool                     OnlyActiveDuringDash {
            get { return m_onlyActiveDuringDash; }
        }

        public string                   AbilityMultiplierStringID {
            get { return m_abilityMultiplierStringID; }
        }

        public int                      GetNumMultipliers() {
            return m_multipliers.Length;
        }

        /// <summary>
        /// Levels past the last multiplier keep the last one.
        /// </summary>
        public float                    GetMultiplierAtLevel(int level) {
            // With three multipliers, level 5 reads index 2 and level -1 reads index 0.
            return m_multipliers[Mathf.Clamp(level, 0, m_multipliers.Length - 1)];
        }

        public float                    GetMultiplier() {
            return GetMultiplierAtLevel(CurrentLevel());
        }

        public float                    GetNextMultiplier() {
            // At the last level this equals GetMultiplier, because the clamp stops at the final
            // entry.
            return GetMultiplierAtLevel(CurrentLevel() + 1);
        }

        private int                     CurrentLevel() {
            // With no PlayerState the level is 0, so the first multiplier is used.
            return PlayerState.Instance != null ? PlayerState.Instance.GetCharacterState(AffectsCharacterType).UpgradableLevel : 0;
        }
    }
}
