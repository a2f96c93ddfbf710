/*
 * A singleton holds per-character, inspector-configured setups for the unbreakable combo. It
 * answers whether a character has an enabled combo and what its localised ability name is.
 * UpdateStrings fills each setup's cached name from a given string table. The queries scan the
 * array linearly and act on the first enabled entry for the character.
 */
using System;
using System.Text;
using UnityEngine;
using Lorsalio.Localisation;

using SonicDash.Constants;
using SonicDash.UI;

namespace SonicDash.Gameplay
{
    public class UnbreakableComboController : MonoSingleton<UnbreakableComboController>
    {
        [Serializable]
        public class UnbreakableComboCharacterSetup
        {
            public CharacterDefines.Type m_character;
            public bool m_enabled = true;
            /// <summary>
            /// Must name a LanguageStringIdentifier member, because UpdateStrings parses it with
            /// Enum.Parse, which throws otherwise.
            /// </summary>
            public string m_abilityNameStringID = string.Empty;

            // This member is to be filled in during run-time based off the string id above
            // for quick UI access
            public string m_abilityName = string.Empty;
        }

        [SerializeField]
        UnbreakableComboCharacterSetup[] m_characterSetups;

        /// <summary>
        /// Disabled entries are skipped, so a character with only disabled entries gets false.
        /// </summary>
        public bool CharacterHasUnbreakableCombo(CharacterDefines.Type character)
        {
            for (int charIndex = 0; charIndex < m_characterSetups.Length; ++charIndex)
            {
                if (m_characterSetups[charIndex].m_character == character &&
                    m_characterSetups[charIndex].m_enabled)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks up the string through HLLanguage.Strings on each call rather than using the cached
        /// m_abilityName. Name is left unchanged when false is returned.
        /// </summary>
        public bool GetName(CharacterDefines.Type character, ref string name)
        {
            for (int charIndex = 0; charIndex < m_characterSetups.Length; ++charIndex)
            {
                if (m_characterSetups[charIndex].m_character == character &&
                    m_characterSetups[charIndex].m_enabled)
                {
                    name = HLLanguage.Strings.GetString(m_characterSetups[charIndex].m_abilityNameStringID);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Refreshes the cached name for every entry, disabled ones included, from the table passed
        /// in.
        /// </summary>
        public void UpdateStrings(HLLanguageStrings languageStrings)
        {
            for (int charIndex = 0; charIndex < m_characterSetups.Length; ++charIndex)
            {
                LanguageStringIdentifier tmp = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), m_characterSetups[charIndex].m_abilityNameStringID);
                m_characterSetups[charIndex].m_abilityName = languageStrings.GetString(tmp);
            }
        }
    }

}
