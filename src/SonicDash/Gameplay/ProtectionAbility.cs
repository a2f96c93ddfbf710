using UnityEngine;
namespace SonicDash.Gameplay {
    /// <summary>
    /// A character's bonus ability that protects it from one kind of threat.
    /// </summary>
    public class ProtectionAbility : BonusAbilityObject {
        public enum ThreatType {
            None,
            Mine,
            Spike,
            MotoBug,
            BuzzBomber,
            Crabmeat
        }

        [SerializeField]
        private ThreatType              m_protectsAgainst = ThreatType.None;

        public ThreatType               ProtectsAgainst {
            get { return m_protectsAgainst; }
        }
    }
}
