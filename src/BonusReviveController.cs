/*
 * Tracks extra revives per character for a run, kept as a serialized list of per-character setups
 * inside a singleton. Callers look a character up by type. Reset refills that character's
 * remaining count from its configured total, and UseCharacterBonusRevive spends one at a time.
 * Every public method goes through GetCharacterRevive and treats an unlisted character as having
 * no revives and no name. The remaining count starts at zero, so Reset must run before any revive
 * can be used.
 */
using Lorsalio.Localisation;
using SonicDash.Constants;
using System;
using UnityEngine;

public class BonusReviveController : MonoSingleton<BonusReviveController> {
    [Serializable]
    public class BonusReviveCharacterSetup {
        public SonicDash.Constants.CharacterDefines.Type    m_character;
        public int                                          m_bonusRevives;
        private int                                         m_currentRevives;
        public bool                                         m_enabled = true;
        public string                                       m_abilityNameStringID = string.Empty;
        public string                                       m_abilityName = string.Empty;

        /// <summary>
        /// Spends one revive only when the setup is enabled and one remains; e.g. with
        /// m_bonusRevives 2 after Reset, three calls return true, true, then false.
        /// </summary>
        public bool             UseRevive() {
            if (m_enabled) {
                if (m_currentRevives > 0) {
                    m_currentRevives--;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same test as UseRevive but leaves the count unchanged, so callers can check
        /// before committing to a revive.
        /// </summary>
        public bool             CanUseRevive() {
            if (m_enabled) {
                if (m_currentRevives > 0) {
                    return true;
                }
            }
            return false;
        }

        public void             Reset() {
            m_currentRevives    = m_bonusRevives;
        }
    }

    [SerializeField]
    private BonusReviveCharacterSetup[]                 m_characterSetups;

    public void             Reset(SonicDash.Constants.CharacterDefines.Type character){
        BonusReviveCharacterSetup characterRevive = GetCharacterRevive(character);
        if (characterRevive != null) {
            characterRevive.Reset();
        }
    }

    public bool             UseCharacterBonusRevive(SonicDash.Constants.CharacterDefines.Type character) {
        BonusReviveCharacterSetup characterRevive = GetCharacterRevive(character);
        if (characterRevive != null) {
            return characterRevive.UseRevive();
        }
        return false;
    }

    public bool             CanUseCharacterBonusRevive(SonicDash.Constants.CharacterDefines.Type character) {
        BonusReviveCharacterSetup characterRevive = GetCharacterRevive(character);
        if (characterRevive != null) {
            return characterRevive.CanUseRevive();
        }
        return false;
    }

    /// <summary>
    /// Leaves name untouched and returns false when the character has no setup; this lookup does
    /// not check m_enabled.
    /// </summary>
    public bool             GetName(SonicDash.Constants.CharacterDefines.Type character, ref string name) {
        BonusReviveCharacterSetup characterRevive = GetCharacterRevive(character);
        if (characterRevive != null) {
            name    = HLLanguage.Strings.GetString(characterRevive.m_abilityNameStringID);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Enum.Parse throws when an entry's ID is not a LanguageStringIdentifier member name, and
    /// entries after that one then keep their old names.
    /// </summary>
    public void             UpdateStrings(HLLanguageStrings languageStrings){
        for (int nS = 0; nS < m_characterSetups.Length; nS++) {
            LanguageStringIdentifier name       = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), m_characterSetups[nS].m_abilityNameStringID);
            m_characterSetups[nS].m_abilityName = languageStrings.GetString(name);
        }
    }

    /// <summary>
    /// Linear search that returns the first setup whose type matches, so a second entry for the
    /// same character is never reached; returns null when nothing matches.
    /// </summary>
    private BonusReviveCharacterSetup GetCharacterRevive(SonicDash.Constants.CharacterDefines.Type character) {
        for (int characterID = 0; characterID < m_characterSetups.Length; characterID++) {
            if (m_characterSetups[characterID].m_character == character) {
                return m_characterSetups[characterID];
            }
        }
        return null;
    }
}
