/*
 * Builds and holds what the character-select info panel shows for one character: its localised
 * name and descriptions, a "+N%" score-bonus string and a colour set for each upgrade level, and a
 * purchase or upgrade cost. SelectedCharacter is the entry point that fills this state and then
 * sets portraits, buttons and next-level labels, and most properties just read back what it
 * stored. The state is in static fields, so every instance shares it, and values set for one
 * character stay until a later call overwrites them. CharacterSelectedInfoAbilityLevel rows read
 * it per level through the singleton. Purchase and upgrade requests are passed on to
 * CharacterUnLocks and CharacterSelectPage.
 */
using UnityEngine;
using UnityEngine.UI;
using Lorsalio.Localisation;
using SonicDash.Constants;
using SonicDash.XP;
using SonicDash.Inventory;

namespace SonicDash.UI.Content
{
    public class CharacterSelectedInfo : MonoSingleton<CharacterSelectedInfo>
    {        
		/// <summary>
		/// Colours for one row of the level list. SelectedCharacter fills one per level by copying
		/// from one of the serialised colour groups.
		/// </summary>
		public struct AbilityLevelInfo
		{
			public Color m_backgroundGradientStart;
			public Color m_backgroundGradientEnd;
			public Color m_lvlColor;
			public Color m_textColor;
			public Color m_valueGradientStart;
			public Color m_valueGradientEnd;
		}
        #region Public Entries

        public LanguageStringIdentifier Name
		{
			get {return s_name;}
		}
		
		/// <summary>
		/// Setters on these properties accept and discard any value; the backing fields change only
		/// inside SelectedCharacter and RefreshUpgradeAbilityButton.
		/// </summary>
		public string NameString
		{
			get {return s_nameString;}
			set {}
		}		
		
        public string AbilityShortDescription
        {
            get { return s_abilityShortDescription; }
            set { }
        }
		
		public string ScoreBonusShortDescription
		{
			get {return s_scoreBonusShortDescription;}
			set {}
		}
		
		/// <summary>
		/// One "+N%" string per upgrade level, indexed from 0, and null until a non-Sonic character
		/// has been selected. The getter returns the stored array itself, so writing into it
		/// changes what every row reads.
		/// </summary>
		public string[] ScoreBonusValueLevels
		{
			get {return s_scoreBonusValues;}
			set {}
		}
				
		/// <summary>
		/// Same length and indexing as ScoreBonusValueLevels.
		/// </summary>
		public AbilityLevelInfo[] AbilitiesLevelsInfo
		{
			get {return s_abilitiesLevelsValues;}
		}

		public string NextLevelScoreBonusValue
		{
			get 
			{
				// Past the top level s_nextLevel equals the array length, so this yields empty,
				// which SelectedCharacter then uses to hide the next-level text; so does a
				// selection (the first character) for which the values were never built.
				if ( (s_scoreBonusValues != null) && (s_nextLevel >= 0) && (s_nextLevel < s_scoreBonusValues.Length) )
				{
					return s_scoreBonusValues[s_nextLevel];
				}
				return string.Empty;
			}
			set {}
		}	
		/// <summary>
		/// Maps a zero-based level index to an XP figure: the first locked level gets the first
		/// evolve XP, the second locked level the second, and every other level, not only the last
		/// one, falls through to the final evolve XP.
		/// </summary>
		public string XPvalue(int level)
		{
			if (level == CharacterAbilityLevels.Instance.firstAbilityLockedLevel)
			{
				return XPManager.Instance.CharacterFirstEvolveXP.ToString();
			}
			else if(level == CharacterAbilityLevels.Instance.secondAbilityLockedLevel)
			{
				return XPManager.Instance.CharacterSecondEvolveXP.ToString();
			}
			else
			{
				return XPManager.Instance.CharacterFinalEvolveXP.ToString();
			}
		}

        public string PurchaseCharacterCost
        {
            get { return s_purchaseCharacterCost; }
            set { }
        }

        public string UpgradeAbilityCost
        {
            get { return s_upgradeAbilityCost; }
            set { }
        }

        /// <summary>
        /// Read from CharacterAbilityLevels on every access instead of from the cached fields, so
        /// it reflects an upgrade made after SelectedCharacter ran, while the row colours and
        /// s_nextLevel do not.
        /// </summary>
        public int SelectedCharacterLevel	
		{
			get {return CharacterAbilityLevels.Instance.GetUpgradableLevel (s_character);}
			private set {}
		}
		
		/// <summary>
		/// Passes the close on to CharacterSelectPage.UpdateCharacterSelected; no state here
		/// changes.
		/// </summary>
		public void DialogShutdown()
		{
			CharacterSelectPage.Instance.UpdateCharacterSelected();
		}

        /// <summary>
        /// Stores the character, rebuilds the per-level data for non-Sonic characters, then
        /// refreshes banner colours, buttons and the next-level labels. None of this state updates
        /// itself, so it is current only as of the last call.
        /// </summary>
        public void SelectedCharacter(CharacterDefines.Type selected)
        {
			s_character = selected;

			// Sonic skips the whole rebuild: name, descriptions, per-level arrays, scroll position
			// and portraits stay as they were before the call, and only the steps after this block
			// run.
			if (selected != CharacterDefines.Type.Sonic)
			{
				int charId = CharacterDefines.GetCharacterID(selected);
				s_name = CharacterDefines.GetLocalisedName(selected);
				s_nameString = HLLanguage.Strings.GetString(s_name);
				s_abilityShortDescription = HLLanguage.Strings.GetString(CharacterDefines.GetLocalisedSignatureAbility ( s_character , true, false));
				s_scoreBonusShortDescription = HLLanguage.Strings.GetString(CharacterAbilityLevels.Instance.GetUpgradableMultiplierNameShortStringId(s_character));
				int speedDashLevel = CharacterAbilityLevels.Instance.GetUpgradableLevel(s_character);
				// Index of the row after the current level, read by NextLevelScoreBonusValue.
				s_nextLevel = speedDashLevel+1;
				// GetNumUpgradeLevels is a count, so maxLevel is the highest zero-based level and
				// the arrays below get one slot per level.
				int maxLevel = CharacterAbilityLevels.Instance.GetNumUpgradeLevels(s_character) - 1;
				// Puts the current level's row in view, with 1 as the top of the scroll range:
				// with 5 levels (maxLevel 4) and current level 1 the position is 1 - 1/4 = 0.75,
				// and at the highest level it is 0. The float cast stops the division truncating
				// to 0.
				m_scroll.verticalNormalizedPosition = 1.0f - (speedDashLevel / (float)maxLevel);
				s_scoreBonusValues = new string[ maxLevel + 1 ];
				s_abilitiesLevelsValues = new AbilityLevelInfo[ maxLevel + 1 ];
				for (int i=0; i<=maxLevel; i++)
				{
					// The multiplier becomes a percentage gain: a level multiplier of 1.25 gives
					// (1.25 - 1) * 100 = 25 and the string "+25%". The multiplier table is indexed
					// by the character ID, not the enum value.
					s_scoreBonusValues [ i ] = "+" + 
						((CharacterAbilityLevels.Instance.m_CharacterAbilityLevelsAmounts [ charId ].GetScoreMultiplierAtLevel(i)-1.0f)*100.0f).ToString () + "%";
					// A level is special when it appears anywhere in m_specialLevels; a duplicate
					// entry changes nothing.
					bool special = false;
					for (int j=0; j<m_specialLevels.Length; j++)
					{
						if (i == m_specialLevels[j])
						{
							special = true;
						}
					}
										
					// Branches are tested in order, so position relative to the current level
					// beats being special: with current level 2 and special levels {2, 5}, rows 0
					// and 1 are owned, 2 is current, 3 is next, 4 is normal and 5 is special. Only
					// rows past the next one can get the special background.
					if  (i < speedDashLevel)
					{								
						// Owned ability level					
						s_abilitiesLevelsValues [ i ].m_backgroundGradientStart = m_abilityGradientOwnedStart;
						s_abilitiesLevelsValues [ i ].m_backgroundGradientEnd = m_abilityGradientOwnedEnd;
						s_abilitiesLevelsValues [ i ].m_lvlColor = m_abilityColorLevelOwned;
						s_abilitiesLevelsValues [ i ].m_textColor = m_abilityColorTextOwned;
						s_abilitiesLevelsValues [ i ].m_valueGradientStart = m_abilityGradientValueOwnedStart;
						s_abilitiesLevelsValues [ i ].m_valueGradientEnd = m_abilityGradientValueOwnedEnd;						

					}
					else if (i == speedDashLevel)
					{
						// Current ability level
						s_abilitiesLevelsValues [ i ].m_backgroundGradientStart = m_abilityGradientCurrentStart;
						s_abilitiesLevelsValues [ i ].m_backgroundGradientEnd = m_abilityGradientCurrentEnd;
						s_abilitiesLevelsValues [ i ].m_lvlColor = m_abilityColorLevelCurrent;
						s_abilitiesLevelsValues [ i ].m_textColor = m_abilityColorTextCurrent;
						s_abilitiesLevelsValues [ i ].m_valueGradientStart = m_abilityGradientValueCurrentStart;
						s_abilitiesLevelsValues [ i ].m_valueGradientEnd = m_abilityGradientValueCurrentEnd;
					}
					else if (i == speedDashLevel+1)
					{						
						// Next ability level
						s_abilitiesLevelsValues [ i ].m_backgroundGradientStart = m_abilityGradientNextStart;
						s_abilitiesLevelsValues [ i ].m_backgroundGradientEnd = m_abilityGradientNextEnd;
						s_abilitiesLevelsValues [ i ].m_lvlColor = m_abilityColorLevelNext;
						s_abilitiesLevelsValues [ i ].m_textColor = m_abilityColorTextNext;
						s_abilitiesLevelsValues [ i ].m_valueGradientStart = m_abilityGradientValueNextStart;
						s_abilitiesLevelsValues [ i ].m_valueGradientEnd = m_abilityGradientValueNextEnd;
					}					
					else if (special == true)
					{						
						// Special ability level
						s_abilitiesLevelsValues [ i ].m_backgroundGradientStart = m_abilityGradientSpecialStart;
						s_abilitiesLevelsValues [ i ].m_backgroundGradientEnd = m_abilityGradientSpecialEnd;
						s_abilitiesLevelsValues [ i ].m_lvlColor = m_abilityColorLevelSpecial;
						s_abilitiesLevelsValues [ i ].m_textColor = m_abilityColorTextSpecial;
						s_abilitiesLevelsValues [ i ].m_valueGradientStart = m_abilityGradientValueSpecialStart;
						s_abilitiesLevelsValues [ i ].m_valueGradientEnd = m_abilityGradientValueSpecialEnd;
					}					
					else 
					{						
						// Normal ability level
						s_abilitiesLevelsValues [ i ].m_backgroundGradientStart = m_abilityGradientNormalStart;
						s_abilitiesLevelsValues [ i ].m_backgroundGradientEnd = m_abilityGradientNormalEnd;
						s_abilitiesLevelsValues [ i ].m_lvlColor = m_abilityColorLevelNormal;
						s_abilitiesLevelsValues [ i ].m_textColor = m_abilityColorTextNormal;
						s_abilitiesLevelsValues [ i ].m_valueGradientStart = m_abilityGradientValueNormalStart;
						s_abilitiesLevelsValues [ i ].m_valueGradientEnd = m_abilityGradientValueNormalEnd;						
					}
					
					// Special rows take the special value gradient even when owned, current or
					// next, so in the example above row 2 keeps the current background but shows
					// special value colours.
					if (special == true) // always use the unlock value colour as this is special
					{
						s_abilitiesLevelsValues [ i ].m_valueGradientStart = m_abilityGradientValueSpecialStart;
						s_abilitiesLevelsValues [ i ].m_valueGradientEnd = m_abilityGradientValueSpecialEnd;						
					}
				}				

				// Only the portrait and background whose index equals the character ID stay
				// active. The backgrounds array is indexed with the portraits' count, so it needs
				// at least as many entries.
				for (int i=0; i<m_characterProtraits.Length; i++)
				{
					m_characterProtraits[i].SetActive(i == charId);
					m_characterBackgrounds[i].SetActive(i == charId);
				}
            }

            // These run for every character, Sonic included. The button refresh must come before
            // the visibility check below, because that check reads whether the purchase button is
            // active.
            UpdateBannerGradients();
            RefreshUpgradeAbilityButton();

            // Hide the multiplier info when buying a character
            bool showMultiplierInfo = !string.IsNullOrEmpty(NextLevelScoreBonusValue);
            if ( (m_purchaseCharacterButton != null) && m_purchaseCharacterButton.activeSelf )
            {
                showMultiplierInfo = false;
            }
            if (m_nextLevelText != null)
            {
                m_nextLevelText.SetActive ( showMultiplierInfo );
            }
            if (m_nextMulitplierText != null)
            {
                m_nextMulitplierText.SetActive ( showMultiplierInfo );
            }
        }

        public void PurchaseCharacter()
        {
            CharacterUnLocks.Instance.PurchaseCharacter(s_character, false);
        }

        public void UpgradeAbilityLevel()
        {
            CharacterSelectPage.Instance.UpgradeAbilityLevel();
        }

        #endregion


        #region Internal Methods

        private void UpdateBannerGradients()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // this returns before searching the children of a destroyed object.
            if (this == null)
                return;

            // Passing true includes inactive children, so hidden banners are recoloured too.
            var components = GetComponentsInChildren<TeamColouriserGradient>(true);
            for (int i = 0; i < components.Length; i++)
            {
                components[i].Colourise(s_character);
            }
        }
		

		
        /// <summary>
        /// A locked character gets its purchase cost and only the purchase button; an unlocked one
        /// never shows the purchase button and shows the upgrade button only while CanUpgrade
        /// holds. Each cost string is written only when its button is shown, so otherwise it keeps
        /// its last value.
        /// </summary>
        private void RefreshUpgradeAbilityButton()
        {
            if ( ! CharacterUnLocks.Instance.GetIsUnlocked(s_character))
            {
                s_purchaseCharacterCost = CharacterUnLocks.Instance.GetCharacterCost(s_character).ToString();
                m_purchaseCharacterButton.SetActive(true);
                m_abilityUpgradeButton.SetActive(false);
            }
            else
            {
                m_purchaseCharacterButton.SetActive(false);

                if(CharacterAbilityLevels.Instance.CanUpgrade(s_character))
                {
                    s_upgradeAbilityCost = CharacterAbilityLevels.Instance.CalcNextAbilityLevelCost(s_character).ToString();
                    m_abilityUpgradeButton.SetActive(true);
                }
                else
                {
                    m_abilityUpgradeButton.SetActive(false);
                }
            }
        }

        #endregion


        #region Private Serialised Members

		// base abilities
		[SerializeField] UnityEngine.GameObject[] m_characterProtraits = null;
		[SerializeField] UnityEngine.GameObject[] m_characterBackgrounds = null;

        /// <summary>
        /// Its active state is set by RefreshUpgradeAbilityButton and then read by
        /// SelectedCharacter to hide the next-level labels.
        /// </summary>
        [SerializeField] UnityEngine.GameObject m_purchaseCharacterButton = null;

        [SerializeField] UnityEngine.GameObject m_abilityUpgradeButton = null;

        [SerializeField] UnityEngine.GameObject m_nextLevelText = null;
        [SerializeField] UnityEngine.GameObject m_nextMulitplierText = null;

        // special levels list
		[SerializeField] int [] m_specialLevels;
				
		// scroll view
		[SerializeField] ScrollRect m_scroll = null;

		// colours
		// NORMAL
		[SerializeField] Color m_abilityGradientNormalStart = Color.black;		
		[SerializeField] Color m_abilityGradientNormalEnd = Color.black;	
		[SerializeField] Color m_abilityColorLevelNormal = Color.black;
		[SerializeField] Color m_abilityColorTextNormal = Color.black;
		[SerializeField] Color m_abilityGradientValueNormalStart = Color.black;
		[SerializeField] Color m_abilityGradientValueNormalEnd = Color.black;
		// SPECIAL
		[SerializeField] Color m_abilityGradientSpecialStart = Color.black;
		[SerializeField] Color m_abilityGradientSpecialEnd = Color.black;	
		[SerializeField] Color m_abilityColorLevelSpecial = Color.black;
		[SerializeField] Color m_abilityColorTextSpecial = Color.black;
		[SerializeField] Color m_abilityGradientValueSpecialStart = Color.black;
		[SerializeField] Color m_abilityGradientValueSpecialEnd = Color.black;
		// OWNED
		[SerializeField] Color m_abilityGradientOwnedStart = Color.black;		
		[SerializeField] Color m_abilityGradientOwnedEnd = Color.black;		
		[SerializeField] Color m_abilityColorLevelOwned = Color.black;
		[SerializeField] Color m_abilityColorTextOwned = Color.black;
		[SerializeField] Color m_abilityGradientValueOwnedStart = Color.black;
		[SerializeField] Color m_abilityGradientValueOwnedEnd = Color.black;
		// CURRENT
		[SerializeField] Color m_abilityGradientCurrentStart = Color.black;
		[SerializeField] Color m_abilityGradientCurrentEnd = Color.black;	
		[SerializeField] Color m_abilityColorLevelCurrent = Color.black;
		[SerializeField] Color m_abilityColorTextCurrent = Color.black;
		[SerializeField] Color m_abilityGradientValueCurrentStart = Color.black;
		[SerializeField] Color m_abilityGradientValueCurrentEnd = Color.black;
		// NEXT
		[SerializeField] Color m_abilityGradientNextStart = Color.black;
		[SerializeField] Color m_abilityGradientNextEnd = Color.black;	
		[SerializeField] Color m_abilityColorLevelNext = Color.black;
		[SerializeField] Color m_abilityColorTextNext = Color.black;
		[SerializeField] Color m_abilityGradientValueNextStart = Color.black;
		[SerializeField] Color m_abilityGradientValueNextEnd = Color.black;
        #endregion

        #region Class Members


        // Current Character
        private static CharacterDefines.Type s_character = CharacterDefines.Type.Sonic;

	
		// CHARACTER SELECTED INFO
		
        // The character's name
        private static LanguageStringIdentifier s_name = LanguageStringIdentifier.NAME_SONIC;

        // The string version of name
        private static string s_nameString = string.Empty;	
		
        // The character's description
        private static string s_abilityShortDescription = string.Empty;

        // The character's ability name
        private static string s_scoreBonusShortDescription = string.Empty;
		
        // The character's score bonus
        private static string[] s_scoreBonusValues = null;
		
        // Values for ability abilities
        private static AbilityLevelInfo[] s_abilitiesLevelsValues = null;
		
		// next levels info		
		private static int s_nextLevel;
		
        // Character Purchase cost
        private static string s_purchaseCharacterCost = "0";

        // Character ability upgrade cost
        private static string s_upgradeAbilityCost = "0";

        #endregion
    }


}
