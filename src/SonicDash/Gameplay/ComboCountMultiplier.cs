/*
 * Bonus ability that multiplies one score criterion. While locked, Multiplier reads 1, so applying
 * it leaves scores unchanged; e.g. unlocked with 2 it gives 2, and locked it gives 1.
 */
using UnityEngine;
namespace SonicDash.Gameplay {
    public class ComboCountMultiplier : BonusAbilityObject {
        [SerializeField]
        private Scoring.ScoreCriteria   m_affectsScoreModifier;
        /// <summary>
        /// Limited to 1 to 50 in the inspector; the setter is private, so the value comes only from
        /// serialized data.
        /// </summary>
        [Range(1, 50)][SerializeField]
        private int                     m_multiplier = 2;

        public int                    Multiplier {
            get { return m_unlocked ? m_multiplier : 1; }
            private set { m_multiplier = value; }
        }

        public Scoring.ScoreCriteria   AffectsScoreModifier {
            get { return m_affectsScoreModifier; }
            set { m_affectsScoreModifier = value; }
        }
    }
}
