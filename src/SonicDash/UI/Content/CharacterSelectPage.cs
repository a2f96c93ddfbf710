/*
 * Drives the team-selection menu by keeping a three-slot team array, loading it from
 * CharacterLoader on Show and writing it to player state on Hide or through SaveTeam. Changing the
 * selected slot, placing or buying a character and upgrading an ability all lead into shared
 * refreshes, mostly OnTeamChanged, which push the team back to the loader and redraw slot
 * contents, ability pips, buy and upgrade buttons, banner gradients and carousel borders. Most
 * displays read the character in the current slot, so m_currentCharacterSlot must be set before
 * those refreshes run. A snapshot taken on Show and SaveTeam lets DialogGeneralInformationConfirm
 * roll edits back.
 */
using System;
using System.Collections.Generic;
using SonicDash.Constants;
using UnityEngine;
using UnityEngine.UI;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.Inventory;
using Lorsalio.Localisation;
using SonicDash.FTUE;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// Page singleton reached through Instance, which is only assigned once Awake has run.
    /// </summary>
    public class CharacterSelectPage : MenuPage
    {
        #region inspector
        [SerializeField]
        PropertyReference m_purchaseCharacterInteraction;
        [SerializeField]
        PropertyReference m_purchaseCharacterButton;
        [SerializeField]
        PropertyReference m_purchaseCharacterCost;
        [SerializeField]
        PropertyReference m_abilityUpgradeButton;

        [SerializeField]
        Button m_abilityUpgradeInteractive;

        [SerializeField]
        PropertyReference m_abilityUpgradeCost;

        [SerializeField]
        PropertyReference m_abilityEvolveButton;

        /// <summary>
        /// One toggle per level pip; ShowAbilityLevel drives the first five entries and skips any
        /// that are null.
        /// </summary>
        [SerializeField]
        PropertyReference[] m_abilityLevelDisplay = new PropertyReference[5];

        /// <summary>
        /// These four colours are applied by ShowAbilityLevel through SubAbility1ColourProperty and
        /// SubAbility2ColourProperty according to the current character's level.
        /// </summary>
        [SerializeField]
        Color SubAbility1LockedColour = new Color(1,1,1,1);

        [SerializeField]
        Color SubAbility1UnLockedColour = new Color(1, 1, 1, 1);

        [SerializeField]
        Color SubAbility2LockedColour = new Color(1, 1, 1, 1);

        [SerializeField]
        Color SubAbility2UnLockedColour = new Color(1, 1, 1, 1);

        [SerializeField]
        private PropertyReference SubAbility1ColourProperty;

        [SerializeField]
        private PropertyReference SubAbility2ColourProperty;

        /// <summary>
        /// Normal colour of carousel element borders, chosen by UpdateCarouselBorders according to
        /// whether the element's character is in the team.
        /// </summary>
        [SerializeField]
        Color m_charBorderColourUnselected = Color.white;

        [SerializeField]
        Color m_charBorderColourInTeam = Color.white;

        [SerializeField]
        UnityEngine.Events.UnityEvent m_onShowCharacter;

        [SerializeField]
        Button m_showRunnersButton;

        [SerializeField]
        Button m_infoButtonInteraction;
        #endregion

        #region public interface
        /// <summary>
        /// Values map one to one onto slot indices 0 to 2, which lets the code cast between a slot
        /// number and a mode.
        /// </summary>
        public enum SelectMode
        {
            CharacterLeft,
            CharacterCentre,
            CharacterRight
        }

        /// <summary>
        /// Team by slot index; a slot holding CharacterDefines.Type.None is empty.
        /// </summary>
        CharacterDefines.Type[] m_characterSlots = new CharacterDefines.Type[3];
        /// <summary>
        /// The team as it was when last shown or saved, restored by DialogGeneralInformationConfirm.
        /// </summary>
        CharacterDefines.Type[] m_characterSlotAtStart = new CharacterDefines.Type[3];
        /// <summary>
        /// Per-slot content components, filled once in Show and sorted by Slot so that list index
        /// equals slot index.
        /// </summary>
        List<CharacterSlotSpecificContent> m_characterSlotSpecificContent = new List<CharacterSlotSpecificContent>();

        public static CharacterSelectPage Instance { get; private set; }

        public void UpdateCharacterSelected()
        {
            CharacterSelectedInfo.Instance.SelectedCharacter(CurrentlySelectedCharacter);
        }

        /// <summary>
        /// Level of the character in the current slot; the setter is empty, so the value is always
        /// read live.
        /// </summary>
        public int SelectedCharacterLevel {
            get
            {
                return CharacterAbilityLevels.Instance.GetUpgradableLevel(CurrentlySelectedCharacter);
            }
            private set { }
        }

        public SelectMode ScreenSelectMode 
        {
            get { return m_screenSelectMode; }
            set { m_screenSelectMode = value; }
        }

        /// <summary>
        /// Sets evolvePoint to 1 or 2 when the upgradable level minus one equals the first or
        /// second locked level, and otherwise leaves the caller's value unchanged. Example: with
        /// firstAbilityLockedLevel 5 and an upgradable level of 6, evolvePoint becomes 1.
        /// </summary>
        public void GetEvolvePoint(ref int evolvePoint)
        {
            if (CharacterAbilityLevels.Instance.GetUpgradableLevel(CurrentlySelectedCharacter) - 1 == CharacterAbilityLevels.Instance.firstAbilityLockedLevel)
            {
                evolvePoint = 1;
            }else if(CharacterAbilityLevels.Instance.GetUpgradableLevel(CurrentlySelectedCharacter) - 1 == CharacterAbilityLevels.Instance.secondAbilityLockedLevel)
            {
                evolvePoint = 2;
            }
        }

        /// <summary>
        /// Reports the first slot holding character through characterSlot, which is untouched when
        /// the result is false. Passing None finds the first empty slot.
        /// </summary>
        public bool InTeam(CharacterDefines.Type character, ref int characterSlot)
        {
            for (int i = 0; i < m_characterSlots.Length; i++)
            {
                if (m_characterSlots[i] == character)
                {
                    characterSlot = i;
                    return true;
                }
            }
            return false;
        }

        public void PurchaseCharacter()
        {
            CharacterUnLocks.Instance.PurchaseCharacter(CurrentlySelectedCharacter, false);
        }

        /// <summary>
        /// Hands only the first slot whose character is not unlocked to CharacterUnLocks, then
        /// stops.
        /// </summary>
        public void UnpurchasedCharacter()
        {
            for(int i = 0; i < m_characterSlots.Length; i++)
            {
                if(!CharacterUnLocks.Instance.GetIsUnlocked(m_characterSlots[i]))
                {
                    CharacterUnLocks.Instance.UnpurchasedCharacter(m_characterSlots[i]);
                    break;
                }
            }
        }

        /// <summary>
        /// Runs after a purchase: it refreshes carousel states, places the character in the current
        /// slot, rebuilds the buttons for the new unlocked state, and then opens the confirmation
        /// dialog with the character's name and ability string IDs.
        /// </summary>
        public void UpdatePurchaseState( CharacterDefines.Type character )
        {
            Carousel carousel = GetComponentInChildren<Carousel>();
            if( carousel != null )
            {
                carousel.UpdatePurchaseStatus();
                carousel.UpdateLockedStatus();
            }

            UpdateCharacterSlots( character );

            RefreshUpgradeAbilityButton();

            //Open confirmation window
            DialogConfirmedPurchase.DisplayProperties props = new DialogConfirmedPurchase.DisplayProperties();
            props.m_characterSpriteLabelID = CharacterDefines.GetLocalisedName(character);
            props.m_character = character;

            GetCharacterAbilityStrings( character, ref props );

            DialogConfirmedPurchaseHelper.OpenDialogConfirmedPurchase(props);
        }


        /// <summary>
        /// Invoked by UpdateSlotInformation, depending on whether the current slot is empty.
        /// </summary>
        [SerializeField]
        public UnityEngine.Events.UnityEvent m_onFilledSlotSelected;
        [SerializeField]
        public UnityEngine.Events.UnityEvent m_onEmptySlotSelected;

        #region character specific string delegates
        /// <summary>
        /// RefreshUpgradeAbilityButton rewrites most of these fields for the current character; the
        /// bonus ability names and the sprite fields are not set anywhere in this class.
        /// </summary>
        [DefaultPropertyValue("Name")]                      public string m_characterName                           = string.Empty;
        [DefaultPropertyValue("Core Ability")]              public string m_coreAbilityName                         = string.Empty;
        [DefaultPropertyValue("Score Multiplier")]          public string m_characterUpgradableAbilityName          = string.Empty;
        [DefaultPropertyValue("Score")]                     public string m_characterUpgradableAbilityNameShort     = string.Empty;
        [DefaultPropertyValue("x1")]                        public string m_characterUpgradableAbilityValue         = string.Empty;
        [DefaultPropertyValue("X")]                        public string m_characterUpgradableAbilityValuePrefix         = string.Empty;
        [DefaultPropertyValue("Next Level...")]             public string m_characterNextLevelBenefit               = string.Empty;
        [DefaultPropertyValue("Sub Ability 01")]            public string m_characterBonusAbility1Name              = string.Empty;
        [DefaultPropertyValue("Sub Ability 02")]            public string m_characterBonusAbility2Name              = string.Empty;
        [DefaultPropertyValue("1000")]                      public string m_characterPurchaseCost                   = string.Empty;

        [DefaultPropertyValue("Name")]                      public string m_spriteName                              = string.Empty;
        [DefaultPropertyValue("Score Multiplier")]          public string m_spriteUpgradableAbilityName             = string.Empty;
        [DefaultPropertyValue("x1")]                        public string m_spriteUpgradableAbilityValue            = string.Empty;
        [DefaultPropertyValue("1000")]                      public string m_spriteNextUpgradeCost                   = string.Empty;
        #endregion
        #endregion

        #region Data Binding Methods

        /// <summary>
        /// Mode used to pick the slot on Show; OnShowRunnersButtonClicked copies the old value into
        /// m_lastScreenSelectMode before changing it.
        /// </summary>
        SelectMode          m_screenSelectMode      = SelectMode.CharacterCentre;
        public SelectMode  m_lastScreenSelectMode = SelectMode.CharacterCentre;
        /// <summary>
        /// Index 0 to 2 into m_characterSlots; Awake starts it at 1, the centre slot.
        /// </summary>
        private int m_currentCharacterSlot;

        /// <summary>
        /// Reads the current slot directly, so it yields None when that slot is empty.
        /// </summary>
        private CharacterDefines.Type CurrentlySelectedCharacter {
            get
            {
                return m_characterSlots[m_currentCharacterSlot];
            }
        }

        /// <summary>
        /// Maps the four characters that have dialog text to their signature-ability and
        /// score-multiplier string IDs; every other value, None included, gets
        /// LanguageStringIdentifier.None in all four fields.
        /// </summary>
        private void GetCharacterAbilityStrings( CharacterDefines.Type character, ref DialogConfirmedPurchase.DisplayProperties props )
        {
            switch( character )
            {
                case CharacterDefines.Type.Tails:
                {
                    props.m_Ability1NameID  = LanguageStringIdentifier.SIGNATURE_ABILITY_TAILS;
                    props.m_Ability1DescID  = LanguageStringIdentifier.SIGNATURE_ABILITY_TAILS_SHORT;
                    props.m_Ability2NameID  = LanguageStringIdentifier.SCORE_MULTIPLIER_TAILS;
                    props.m_Ability2DescID  = LanguageStringIdentifier.SCORE_MULTIPLIER_TAILS_SHORT;
                    break;
                }
                case CharacterDefines.Type.Knuckles:
                {
                    props.m_Ability1NameID  = LanguageStringIdentifier.SIGNATURE_ABILITY_KNUCKLES;
                    props.m_Ability1DescID  = LanguageStringIdentifier.SIGNATURE_ABILITY_KNUCKLES_SHORT;
                    props.m_Ability2NameID  = LanguageStringIdentifier.SCORE_MULTIPLIER_KNUCKLES;
                    props.m_Ability2DescID  = LanguageStringIdentifier.SCORE_MULTIPLIER_KNUCKLES_SHORT;
                    break;
                }
                case CharacterDefines.Type.Amy:
                {
                    props.m_Ability1NameID  = LanguageStringIdentifier.SIGNATURE_ABILITY_AMY;
                    props.m_Ability1DescID  = LanguageStringIdentifier.SIGNATURE_ABILITY_AMY_SHORT;
                    props.m_Ability2NameID  = LanguageStringIdentifier.SCORE_MULTIPLIER_AMY;
                    props.m_Ability2DescID  = LanguageStringIdentifier.SCORE_MULTIPLIER_AMY_SHORT;
                    break;
                }
                case CharacterDefines.Type.Sticks:
                {
                    props.m_Ability1NameID  = LanguageStringIdentifier.SIGNATURE_ABILITY_STICKS;
                    props.m_Ability1DescID  = LanguageStringIdentifier.SIGNATURE_ABILITY_STICKS_SHORT;
                    props.m_Ability2NameID  = LanguageStringIdentifier.SCORE_MULTIPLIER_STICKS;
                    props.m_Ability2DescID  = LanguageStringIdentifier.SCORE_MULTIPLIER_STICKS_SHORT;
                    break;
                }
                default:
                {
                    props.m_Ability1NameID = LanguageStringIdentifier.None;
                    props.m_Ability1DescID = LanguageStringIdentifier.None;
                    props.m_Ability2NameID = LanguageStringIdentifier.None;
                    props.m_Ability2DescID = LanguageStringIdentifier.None;
                    break;
                }
            }
        }

        /// <summary>
        /// Reports the first None slot through emptySlot, leaving it as passed and returning false
        /// when every slot is filled.
        /// </summary>
        bool GetEmptySlot( ref int emptySlot )
        {
            for( int i = 0; i < m_characterSlots.Length; i++ )
            {
                if( m_characterSlots[i] == CharacterDefines.Type.None )
                {
                    emptySlot = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Places character in the current slot. If it is not yet in the team, the character it
        /// displaces moves to the first other empty slot, or leaves the team if no slot is free:
        /// [Sonic, Tails, None] with current slot 1 and Amy becomes [Sonic, Amy, Tails]. If it
        /// already sits in another slot, the two slots swap, but only while the current slot is
        /// filled. Choosing the character already in the current slot changes nothing.
        /// </summary>
        void UpdateCharacterSlots(CharacterDefines.Type character )
        {
            int existingSlot = -1;

            if( !InTeam(character, ref existingSlot ) )
            {
                for( int i = 0; i < 3; i++ )
                {
                    if( ( i != m_currentCharacterSlot ) && ( m_characterSlots[i] == CharacterDefines.Type.None ) )
                    {
                        m_characterSlots [i] 					= CurrentlySelectedCharacter;
                        break;
                    }
                }
                // Assigned after the loop because the loop reads the old occupant through
                // CurrentlySelectedCharacter, which would already return the new character
                // otherwise.
                m_characterSlots[m_currentCharacterSlot] = character;

                OnTeamChanged();
            }
            else if( existingSlot >= 0 && existingSlot != m_currentCharacterSlot )
            {
                CharacterDefines.Type currentCharacter 		= CurrentlySelectedCharacter;
                // With an empty current slot the swap is skipped and the team stays as it was.
                if( currentCharacter != CharacterDefines.Type.None )
                {
                    m_characterSlots[m_currentCharacterSlot] = m_characterSlots[existingSlot];
                    m_characterSlots[existingSlot] = currentCharacter;
                    OnTeamChanged();
                }
            }
        }

        /// <summary>
        /// Places character in the current slot, refreshes the carousel's purchase and lock states,
        /// then fires the filled-slot or empty-slot event.
        /// </summary>
        public void AddToCurrentSlot( CharacterDefines.Type character )
        {
            UpdateCharacterSlots(character);
            var carousel =  GetComponentInChildren<Carousel>();
            carousel.UpdatePurchaseStatus();
            carousel.UpdateLockedStatus();
            UpdateSlotInformation();
        }

        /// <summary>
        /// A slot equal to the current one is ignored, so repeated calls do nothing. On a change it
        /// syncs the select mode by casting the slot (0 Left, 1 Centre, 2 Right), tells the
        /// carousel which character the new slot holds, and refreshes every display that depends on
        /// the current character.
        /// </summary>
        public void CurrentCharacterSlotChanged( int slot )
        {
            if(slot != m_currentCharacterSlot )
            {
                m_currentCharacterSlot = slot;
                m_screenSelectMode = (SelectMode)( m_currentCharacterSlot); 

                Carousel carousel = GetComponentInChildren<Carousel>();
                if( carousel != null )
                {
                    // Indexes the sorted per-slot content list, so Show must have filled it before
                    // any slot change.
                    carousel.OnCharacterSlotChanged( m_characterSlotSpecificContent[m_currentCharacterSlot].GetCharacter() );
                }

                ShowAbilityLevel();
                RefreshUpgradeAbilityButton();
                UpdateBannerGradients();
                UpdateSlotInformation();
                CharacterSelectedInfo.Instance.SelectedCharacter(CurrentlySelectedCharacter);
            }
        }

        private void UpdateSlotInformation()
        {
            if( CurrentlySelectedCharacter == CharacterDefines.Type.None )
            {
                m_onEmptySlotSelected.Invoke();
            }
            else
            {
                m_onFilledSlotSelected.Invoke();
            }
        }

        public CharacterDefines.Type GetCharacterInSlot( int slot )
        {
            return m_characterSlots[slot];
        }

        /// <summary>
        /// Completion callback passed to UpgradeAbility; it redraws everything after a confirmed
        /// upgrade.
        /// </summary>
        public void UpgradeConfirmed()
        {
            OnTeamChanged();
        }

        /// <summary>
        /// Opens a writer scoped to this call and saves the team through it.
        /// </summary>
        public void SaveTeamFromDoneButton()
        {
            using (var writer = new PlayerStateWriter("SaveTeamFromDoneButton"))
            {
                SaveTeam(writer);
            }
        }

        /// <summary>
        /// Pushes the team to the loader and makes it the new rollback snapshot, then stores it in
        /// player state through the caller's writer when one is given, or through a writer scoped
        /// to this call otherwise.
        /// </summary>
        public void SaveTeam( PlayerStateWriter writer = null )
        {
            SetCharacterLoader();
            m_characterSlots.CopyTo(m_characterSlotAtStart, 0);
            if(writer == null)
            {
                using ( var tempWriter = new PlayerStateWriter("SaveCharacterSlots"))
                {
                    tempWriter.PlayerState.SetCharacterSlots(m_characterSlots);
                }
            }
            else
            {
                writer.PlayerState.SetCharacterSlots(m_characterSlots);
            }
        }

        /// <summary>
        /// Slot index i is passed as the load position, so loader order follows slot order.
        /// </summary>
        public void SetCharacterLoader()
        {
            for( int i = 0; i < m_characterSlots.Length; i++ )
            {
                CharacterLoader.Instance.SetCharacterToLoad( m_characterSlots[i], i ) ;
            }
        }

        /// <summary>
        /// Does nothing when CharacterAbilityLevels has no instance; otherwise it passes the
        /// current slot's content and UpgradeConfirmed as the completion callback.
        /// </summary>
        public void UpgradeAbilityLevel()
        {
            if(CharacterAbilityLevels.Instance!=null)
            {
              CharacterAbilityLevels.Instance.UpgradeAbility(CurrentlySelectedCharacter, m_characterSlotSpecificContent[m_currentCharacterSlot], UpgradeConfirmed);
            }
         }
         

        /// <summary>
        /// Collects the slot content once, reloads the team from CharacterLoader after
        /// SetupDefault, snapshots it for rollback, and then selects the slot that matches the
        /// stored screen mode.
        /// </summary>
        public override void Show()
        {
            base.Show();

            // Filled only on the first Show and includes inactive children; sorting by Slot makes
            // list index equal to slot number.
            if( m_characterSlotSpecificContent.Count == 0 )
            {
                m_characterSlotSpecificContent.AddRange( GetComponentsInChildren<CharacterSlotSpecificContent>(true) );
                m_characterSlotSpecificContent.Sort(delegate(CharacterSlotSpecificContent c1, CharacterSlotSpecificContent c2)
                {
                    return c1.Slot.CompareTo(c2.Slot);
                } );
            }

            CharacterLoader.Instance.SetupDefault();

            for ( int i = 0; i < m_characterSlots.Length; i++ )
            {
                m_characterSlots[i] = CharacterLoader.Instance.GetCharacterToLoad(i);
            }
            m_characterSlots.CopyTo(m_characterSlotAtStart, 0);

            m_onShowCharacter.Invoke();
            
            // When the stored mode already equals the current slot, this call returns without
            // refreshing, which is why OnTeamChanged runs at the end.
            CurrentCharacterSlotChanged( (int)m_screenSelectMode );

            Carousel carousel = GetComponentInChildren<Carousel>();
            if( carousel != null )
            {
                carousel.UpdatePurchaseStatus();
                carousel.UpdateLockedStatus();
            }

            OnTeamChanged();
        }

        /// <summary>
        /// Saves the team on every hide, so edits are stored without a separate done step.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            SaveTeamFromDoneButton();
        }

        #endregion

        #region Public Getter/Setter
        /// <summary>
        /// Lights level pips. Below max level, (charLevel + 1) % 5 pips light: level 2 lights 3,
        /// level 4 wraps to 0 and level 5 lights 1. At or above the last upgrade level all five
        /// light, or none when the character has no upgrade levels.
        /// </summary>
        public void ShowAbilityLevel()
        {
            int charLevel           = CharacterAbilityLevels.Instance.GetUpgradableLevel( CurrentlySelectedCharacter );
            int activeMultipliers   = ( charLevel + 1 ) % ( 5 );
            int numUpgradeLevels    = CharacterAbilityLevels.Instance.GetNumUpgradeLevels( CurrentlySelectedCharacter );
            if( charLevel >= numUpgradeLevels - 1 ) // at max level
            {
                if( numUpgradeLevels == 0 )
                {
                    activeMultipliers = 0;
                }
                else
                {
                    activeMultipliers = 5;      // max
                }

            }
            for(int i = 0; i < 5; i++)
            {
                bool b = i < activeMultipliers;
                if(m_abilityLevelDisplay[i] != null)
                {
                    m_abilityLevelDisplay[i].Set(b);
                } 
            }

            // Both thresholds are compared against the same upgradable level used for the pips.
            if (charLevel >= 6)
            {
                SubAbility1ColourProperty.Set(SubAbility1UnLockedColour);
            }
            else
            {
                SubAbility1ColourProperty.Set(SubAbility1LockedColour);
            }

            if (charLevel >= 11)
            {
                SubAbility2ColourProperty.Set(SubAbility2UnLockedColour);
            }
            else
            {
                SubAbility2ColourProperty.Set(SubAbility2LockedColour);
            }
        }

        /// <summary>
        /// Rebuilds the buy, upgrade, evolve and info button states and the character text fields
        /// for the current slot. A locked character shows only the buy button, whose price helper
        /// gets the character's product name. An unlocked character hides the buy button and gets
        /// an interactable upgrade button only when CanUpgrade is true. The evolve button ends up
        /// hidden in both branches.
        /// </summary>
        public void RefreshUpgradeAbilityButton()
        {
            CharacterDefines.Type character 		= CurrentlySelectedCharacter;
            var abilityUpgradeButton    = m_abilityUpgradeButton;
            var abilityEvolveButton     = m_abilityEvolveButton;
            var abilityUpgradeCost      = m_abilityUpgradeCost;
            var abilityUpgradeInteractive = m_abilityUpgradeInteractive;

            if( !CharacterUnLocks.Instance.GetIsUnlocked( character ) )
            {
                abilityUpgradeButton.Set(false);
                m_abilityEvolveButton.Set(false);
                m_purchaseCharacterInteraction.Set(true);
                m_purchaseCharacterButton.Set(true);
                // The price helper sits on the parent of the cost label's target object.
                var buyButtonPriceHelper                = m_purchaseCharacterCost.target.transform.parent.gameObject.GetComponent<ProductPriceHelper>();
                buyButtonPriceHelper.ProductID          = CharacterDefines.GetProductName(character);
                buyButtonPriceHelper.RefreshFields();
            }
            else
            {
                m_purchaseCharacterButton.Set(false);
                m_purchaseCharacterInteraction.Set(false);
                if( CharacterAbilityLevels.Instance.CanUpgrade( character )  )
                {
                    abilityUpgradeButton.Set(true);
                    abilityUpgradeInteractive.interactable  = true;
                    abilityUpgradeCost.target.gameObject.SetActive( true );
                    var upgradeButtonPriceHelper                = abilityUpgradeCost.target.transform.parent.gameObject.GetComponent<ProductPriceHelper>();
                    upgradeButtonPriceHelper.RefreshFields();
                }
                else
                {
                    abilityUpgradeButton.Set(false);
                    abilityUpgradeInteractive.interactable  = false;
                    abilityUpgradeCost.target.gameObject.SetActive( false );
                }

                // The FTUE component, when the button has one, is updated after the interactable
                // flag changes.
                FTUEUIComponent upgradeButtonFTUEComponent = abilityUpgradeInteractive.gameObject.GetComponent<FTUEUIComponent>();
                if( upgradeButtonFTUEComponent != null )
                {
                    upgradeButtonFTUEComponent.UpdateActivation();
                }
                abilityEvolveButton.Set(false);
            }

            if( m_infoButtonInteraction != null )
            {
                // Info is available only when the current slot holds a character.
                m_infoButtonInteraction.interactable = ( character != CharacterDefines.Type.None );

                FTUEUIComponent infoButtonFTUEComponent =  m_infoButtonInteraction.gameObject.GetComponent<FTUEUIComponent>();
                if( infoButtonFTUEComponent != null )
                {
                    infoButtonFTUEComponent.UpdateActivation();
                }
            }

            if(CharacterAbilityLevels.Instance)
            {
                m_characterName             = character.ToString();
                // A failed lookup clears the name instead of leaving the previous character's
                // text.
                if( !CharacterAbilityLevels.Instance.GetSignatureAbilityName( character, ref m_coreAbilityName ) )
                {
                    m_coreAbilityName = string.Empty;
                }
                CharacterAbilityLevels.Instance.GetScoreMultiplierPercentage( character, ref m_characterUpgradableAbilityName ); 
                CharacterAbilityLevels.Instance.GetUpgradableMultiplierNameShort( character, ref m_characterUpgradableAbilityNameShort)  ;
                CharacterAbilityLevels.Instance.GetUpgradableMultiplierValue( character, ref m_characterUpgradableAbilityValue );
                CharacterAbilityLevels.Instance.GetUpgradableMultiplierValuePrefix(character, ref m_characterUpgradableAbilityValuePrefix);
                string next                     = string.Empty;
                if( CharacterAbilityLevels.Instance.CanUpgrade( character ) )
                {
                    string s = HLLanguage.Strings.GetString( LanguageStringIdentifier.SCORE_MULTIPLIER_NEXT_PERCENTAGE );
                    float value = 0f;
                    CharacterAbilityLevels.Instance.GetNextUpgradableMultiplierValue(character, ref value);
                    // Turns a multiplier into a rounded percentage: 1.257 gives 25.7, plus 0.5 is
                    // 26.2, which casts to 26.
                    value = (value - 1) * 100;
                    next                            = string.Format(s, (int)((value+0.5f)));
                }
                // Empty when the character cannot upgrade further.
                m_characterNextLevelBenefit          = next;
                m_characterPurchaseCost              = CharacterUnLocks.Instance.GetCharacterCost( character ).ToString();
            }
        }
        #endregion

        #region Unity Functions and Overrides

        /// <summary>
        /// Registered in Awake; it remembers the previous mode and syncs the mode to the current
        /// slot.
        /// </summary>
        public void OnShowRunnersButtonClicked()
        {
            m_lastScreenSelectMode = m_screenSelectMode;
            m_screenSelectMode = (SelectMode)m_currentCharacterSlot;
        }

        /// <summary>
        /// True when CharacterUnLocks reports the character in any slot as not unlocked.
        /// </summary>
        public bool AnySelectedCharacterIsLocked()
        {
            for( int i = 0; i < m_characterSlots.Length; i++ )
            {
                if( !CharacterUnLocks.Instance.GetIsUnlocked( m_characterSlots[i] ) )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rolls the team back to the snapshot from the last Show or SaveTeam, redraws, and reopens
        /// the previous page when one is found in the scene.
        /// </summary>
        public void DialogGeneralInformationConfirm()
        {
            m_characterSlotAtStart.CopyTo(m_characterSlots, 0);
            OnTeamChanged();
            var OpenerCSPage = FindObjectOfType<OpenPreviousMenuPage>();
            if (OpenerCSPage != null)
            {
                OpenerCSPage.OpenPage();
            }
        }

        /// <summary>
        /// Sets the singleton and starts on the centre slot; the runners button listener is added
        /// only when that button is assigned.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Instance                            = this;
            m_currentCharacterSlot              = 1;

            if(m_showRunnersButton!=null)
            {
                m_showRunnersButton.onClick.AddListener( OnShowRunnersButtonClicked );
            }
        }

        /// <summary>
        /// Shared redraw after any team change. The loader is updated first, then every slot
        /// content and display is redrawn from the current team, and the track is reset for FTUE
        /// while the Knuckles tutorial is not complete.
        /// </summary>
        void OnTeamChanged()
        {
            SetCharacterLoader();
            foreach( var csContent in m_characterSlotSpecificContent )
            {
                csContent.Refresh();
            }
            ShowAbilityLevel();
            RefreshUpgradeAbilityButton();
            UpdateBannerGradients();
            UpdateCarouselBorders();
            if( !FTUEManager.Instance.KnucklesTutorialComplete() )
            {
                TracksManager.Instance.ResetTrackForFTUE();
            }
            CharacterSelectedInfo.Instance.SelectedCharacter(CurrentlySelectedCharacter);
        }

        void UpdateBannerGradients()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // this skips the work once the page has been destroyed.
            if( this == null )
                return;
            
            TeamColouriserGradient[] colourisers = GetComponentsInChildren<TeamColouriserGradient>();

            for( int i = 0; i < colourisers.Length; i++ )
            {
                colourisers[i].Colourise( CurrentlySelectedCharacter );
            }
        }

        /// <summary>
        /// Marks each carousel element as in or out of the team and tints its border Button's
        /// normal colour to match.
        /// </summary>
        void UpdateCarouselBorders()
        {
            Carousel carousel = GetComponentInChildren<Carousel>();

            if( carousel != null)
            {
                for( int i = 0; i < carousel.NumElements; i++ )
                {
                    GameObject div		= carousel.GetElement(i);
                    Button border 		= div.GetComponentInChildren<Button>();
                    CharacterSelectionButton characterButton = div.GetComponentInChildren<CharacterSelectionButton>();
                    bool inTeam			= false;

                    if( characterButton )
                    {
                       foreach( var slot in m_characterSlots )
                       {
                            if( slot == characterButton.GetCharacter() )
                            {
                                inTeam = true;
                                break;
                            }
                       }

                        if( inTeam )
                        {
                            characterButton.OnTeamAdded();
                        }
                        else
                        {
                            characterButton.OnTeamRemoved();
                        }
                    }
                    
                    if( border )
                    {
                        // ColorBlock is a struct, so it is copied, changed and assigned back for
                        // the new colour to take effect.
                        var colorblock      = border.colors;
                        colorblock.normalColor = inTeam ? m_charBorderColourInTeam : m_charBorderColourUnselected ;
                        border.colors   = colorblock;
                    }
                }
            }
        }
        #endregion
    }
}
