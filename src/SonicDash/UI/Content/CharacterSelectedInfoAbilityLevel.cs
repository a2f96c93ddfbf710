/*
 * Binds one row of the level list to a fixed zero-based index, m_level, and reads that level's
 * label, score bonus, XP figure and colours from CharacterSelectedInfo's singleton on every
 * access.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI.Content
{
    public class CharacterSelectedInfoAbilityLevel : MonoBehaviour
    {
        #region Public Fields

        public int Level
		{
			// Shown 1-based: m_level 0 displays as level 1. The setter discards its value.
			get {return (m_level+1);}
			set {}
		}
		
		public string ScoreBonusShortDescription
		{
			get {return MonoSingleton<CharacterSelectedInfo>.Instance.ScoreBonusShortDescription;}
			set {}
		}
		
		public string ScoreBonusValue
		{
			// These getters index the shared arrays directly, so a non-Sonic SelectedCharacter
			// call must have built them and m_level must be below their length, or the access
			// throws.
			get {return MonoSingleton<CharacterSelectedInfo>.Instance.ScoreBonusValueLevels[m_level];}
			set {}
		}
		
		public string XPBonusValue
		{
			// Passes the zero-based m_level, not Level.
			get {return MonoSingleton<CharacterSelectedInfo>.Instance.XPvalue(m_level);}
			set {}
		}
		
		public Color AbilitiesLevelsBackgroundGradientStart
		{
			get {return MonoSingleton<CharacterSelectedInfo>.Instance.AbilitiesLevelsInfo[m_level].m_backgroundGradientStart;}
			set {}
		}
		
		public Color AbilitiesLevelsBackgroundGradientEnd
		{
			get {return MonoSingleton<CharacterSelectedInfo>.Instance.AbilitiesLevelsInfo[m_level].m_backgroundGradientEnd;}
			set {}
		}
		
		public Color AbilitiesLevelsColor
		{
			get {return MonoSingleton<CharacterSelectedInfo>.Instance.AbilitiesLevelsInfo[m_level].m_lvlColor;}
			set {}
		}
		
		public Color AbilitiesLevelsColorText
		{
			get {return MonoSingleton<CharacterSelectedInfo>.Instance.AbilitiesLevelsInfo[m_level].m_textColor;}
			set {}
		}
		
		public Color AbilitiesLevelsValueGradientStart
		{
			get {return MonoSingleton<CharacterSelectedInfo>.Instance.AbilitiesLevelsInfo[m_level].m_valueGradientStart;}
			set {}
		}
		
		public Color AbilitiesLevelsValueGradientEnd
		{
			get {return MonoSingleton<CharacterSelectedInfo>.Instance.AbilitiesLevelsInfo[m_level].m_valueGradientEnd;}
			set {}
		}
        #endregion


        #region Private serialised fields

		// level in this abilities list
		[SerializeField] int m_level;
        #endregion
    }
}
