/*
 * Gives a character a dash attack. While the current character's setup is enabled and a dash is
 * under way, each frame kills nearby enemies and credits rings for them. Dispatched events drive
 * the Active flag: dash activation sets it, and run start, run end and dash end clear it. Update
 * reads Active together with m_enabled. Setups are matched to the team's current character by
 * type, and the first match wins.
 */
using Lorsalio.Localisation;
using SonicDash.Gameplay;
using SonicDash.Objects;
using SonicDash.Player;
using SonicDash.Track;
using System;
using UnityEngine;

namespace SonicDash.Gameplay {
    public class DashAttackController : MonoSingleton<DashAttackController> {

        [Serializable]
        public class DashAttackCharacterSetup {
            public SonicDash.Constants.CharacterDefines.Type    m_character;
            private bool                                        m_active;
            public bool                                         m_enabled = true;
            public float                                        m_affectDistance = 15.0f;
            public int                                          m_rings_per_enemy    = 5;
            public int                                          m_rings_per_obstacle = 5;
            public string                                       m_abilityNameStringID = string.Empty;
            public string                                       m_abilityName = string.Empty;

            public bool Active {
                get { return m_active; }
                set { m_active = value; }
            }
        }

        [SerializeField]
        private DashAttackCharacterSetup[]          m_characterSetups;
       

        /// <summary>
        /// Registers for the four events whose Event_ handlers below set or clear Active.
        /// </summary>
        public void Start() {
            HLEventDispatch.RegisterInterest("StartRunning",    this);
            HLEventDispatch.RegisterInterest("EndRunning",      this);
            HLEventDispatch.RegisterInterest("OnDashActivated", this);
            HLEventDispatch.RegisterInterest("OnDashEnded",     this);
        }

        public void             UpdateStrings(HLLanguageStrings languageStrings){
            for (int nS = 0; nS < m_characterSetups.Length; nS++) {
                LanguageStringIdentifier name       = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), m_characterSetups[nS].m_abilityNameStringID);
                m_characterSetups[nS].m_abilityName = languageStrings.GetString(name);
            }
        }

        /// <summary>
        /// The guard covers frames before a team exists; when the current character has no setup,
        /// nothing happens.
        /// </summary>
        private void  Update() {
            if (Team.Instance == null) return;

            int  charID = -1;
            if (this.GetCurrentCharacterSetupID(ref charID) && this.IsActiveForCharacter(charID)) {
                // Example: with m_affectDistance 15 and m_rings_per_enemy 5, three enemies within
                // 15 units are killed and 15 rings are added.
                int numKilled   = Enemy.KillOverDistance(Team.Instance.CurrentCharacter.CurrentPosition, m_characterSetups[charID].m_affectDistance);
                this.AddEnemyScore(charID, numKilled);
            }
        }

        /// <summary>
        /// charID must be a valid index into m_characterSetups, as returned by
        /// GetCurrentCharacterSetupID; an out-of-range index throws.
        /// </summary>
        public bool                     IsActiveForCharacter(int charID) {
            return this.m_characterSetups[charID].m_enabled && this.m_characterSetups[charID].Active;
        }

        public void                     AddEnemyScore(int charID, int numKilled) {
            MonoSingleton<Scoring>.Instance.AddScore(Scoring.ScoreCriteria.RingsCollected, numKilled * this.m_characterSetups[charID].m_rings_per_enemy);
        }

        public void                     AddObstacleScore(int charID, int numKilled) {
            MonoSingleton<Scoring>.Instance.AddScore(Scoring.ScoreCriteria.RingsCollected, numKilled * this.m_characterSetups[charID].m_rings_per_obstacle);
        }


        /// <summary>
        /// Leaves charID unchanged when no setup matches the current character type, so callers
        /// start it at −1 and check the return value.
        /// </summary>
        public bool                     GetCurrentCharacterSetupID(ref int charID) {
            for (int characterID = 0; characterID < this.m_characterSetups.Length; characterID++) {
                if (this.m_characterSetups[characterID].m_character == Team.Instance.CurrentCharacterType) {
                    charID = characterID;
                    return true;
                }
            }
            return false;
        }

        void                        Event_StartRunning() {
            int     charID      = -1;
            if (this.GetCurrentCharacterSetupID(ref charID)) {
                this.m_characterSetups[charID].Active = false;
            }
        }

        void                        Event_EndRunning(PlayerStateWriter writer, string reason) {
            int     charID      = -1;
            if (this.GetCurrentCharacterSetupID(ref charID)) {
                this.m_characterSetups[charID].Active = false;
            }
        }

        /// <summary>
        /// Disabled characters never become active, so Update skips them even during a dash.
        /// </summary>
        void                        Event_OnDashActivated() {
            int     charID      = -1;
            if (this.GetCurrentCharacterSetupID(ref charID)) {
                if (this.m_characterSetups[charID].m_enabled) {
                    this.m_characterSetups[charID].Active = true;
                } else {
                    this.m_characterSetups[charID].Active = false;
                }
            }
        }

        void                        Event_OnDashEnded() {
            int     charID      = -1;
            if (this.GetCurrentCharacterSetupID(ref charID)) {
                this.m_characterSetups[charID].Active = false;
            }
        }

        /// <summary>
        /// Unlike the revive controller's lookup, this one skips disabled setups, so a disabled
        /// ability reports no name.
        /// </summary>
        public bool                     GetName(SonicDash.Constants.CharacterDefines.Type character, ref string name) {
            for (int characterID = 0; characterID < this.m_characterSetups.Length; characterID++) {
                if (this.m_characterSetups[characterID].m_character == character && this.m_characterSetups[characterID].m_enabled) {
                    name    = HLLanguage.Strings.GetString(this.m_characterSetups[characterID].m_abilityNameStringID);
                    return true;
                }
            }
            return false;
        }
    }
}
