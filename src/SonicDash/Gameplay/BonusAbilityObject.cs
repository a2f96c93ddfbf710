/*
 * Base component describing a character bonus ability: which character it affects, whether it is
 * unlocked, and its display names. The names are held both as localisation IDs and as resolved
 * text. UpdateStrings turns the stored IDs into text from a given language table. Subclasses read
 * m_unlocked to decide whether their bonus applies.
 */
using Lorsalio.Localisation;
using System;
using UnityEngine;
namespace SonicDash.Gameplay {
    public class BonusAbilityObject : MonoBehaviour {
        [SerializeField]
        private SonicDash.Constants.CharacterDefines.Type     m_affectsCharacterType;
        /// <summary>
        /// Protected so subclasses can test it directly, as the combo multiplier does when choosing
        /// its value.
        /// </summary>
        [SerializeField]
        protected bool                                  m_unlocked;
        [SerializeField]
        private string                                  m_abilityNameStringID = string.Empty;
        [SerializeField]
        private string                                  m_abilityName = string.Empty;
        [SerializeField]
        private string                                  m_abilityNameShortStringID = string.Empty;
        [SerializeField]
        private string                                  m_abilityNameShort = string.Empty;

        [SerializeField]
        private string                                  m_abilityValuePrefix = string.Empty;

        public bool                                     Unlocked {
            get { return m_unlocked; }
            set { m_unlocked = value; }
        }

        public SonicDash.Constants.CharacterDefines.Type    AffectsCharacterType {
            get { return m_affectsCharacterType; }
            set { m_affectsCharacterType = value; }
        }

        public string                                   AbilityValuePrefix {
            get { return m_abilityValuePrefix; }
            set { m_abilityValuePrefix = value; }
        }

        public string                                   AbilityName {
            get { return m_abilityName; }
            set { m_abilityName = value; }
        }

        public string                                   AbilityNameStringID {
            get { return m_abilityNameStringID; }
            set { m_abilityNameStringID = value; }
        }

        public string                                   AbilityNameShort {
            get { return m_abilityNameShort; }
            set { m_abilityNameShort = value; }
        }

        public string                                   AbilityNameShortStringID {
            get { return m_abilityNameShortStringID; }
            set { m_abilityNameShortStringID = value; }
        }

        /// <summary>
        /// Both IDs must be member names of LanguageStringIdentifier, or Enum.Parse throws. If only
        /// the short ID fails, the full name has already been updated while the short name keeps
        /// its old text.
        /// </summary>
        public void     UpdateStrings(HLLanguageStrings languageStrings){
            LanguageStringIdentifier name   = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), m_abilityNameStringID);
            m_abilityName                   = languageStrings.GetString(name);
            LanguageStringIdentifier nameS  = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), m_abilityNameShortStringID);
            m_abilityNameShort              = languageStrings.GetString(nameS);
        }
    }
}
