/*
 * Fills the strings of a purchase-confirmation dialog from a DisplayProperties bundle. The
 * Properties setter re-enables every assigned text object, resolves localised strings into the
 * five public string fields, and records the character. ShowCharacterImage later hands that
 * character to the CharacterSpecificContent on the same object, so Properties must be set first. A
 * negative upgrade number selects the character-joined layout. Zero or more selects the upgrade
 * layout, which hides the title and both ability names and formats a percentage from the number.
 * The setter is write-only, so the string fields hold its only readable result.
 */
using SonicDash.Constants;
using System;
using UnityEngine;
using UnityEngine.UI;
using Localisation = Lorsalio.Localisation;

public class DialogConfirmedPurchase : MonoBehaviour
{
    /// <summary>
    /// Inputs for one dialog. The default upgrade number of -1 selects the character-joined layout,
    /// and every string ID defaults to the same upgrade-info label.
    /// </summary>
    public class DisplayProperties
    {
        public bool m_evolve = false;
        public SonicDash.Constants.CharacterDefines.Type m_character = CharacterDefines.Type.Sonic;
        public Localisation.LanguageStringIdentifier m_characterSpriteLabelID = Localisation.LanguageStringIdentifier.NAME_SONIC;
        public Localisation.LanguageStringIdentifier m_subTitleID = Localisation.LanguageStringIdentifier.LABEL_UPGRADE_INFO;
        public Localisation.LanguageStringIdentifier m_Ability1NameID = Localisation.LanguageStringIdentifier.LABEL_UPGRADE_INFO;
        public Localisation.LanguageStringIdentifier m_Ability1DescID = Localisation.LanguageStringIdentifier.LABEL_UPGRADE_INFO;
        public Localisation.LanguageStringIdentifier m_Ability2NameID = Localisation.LanguageStringIdentifier.LABEL_UPGRADE_INFO;
        public Localisation.LanguageStringIdentifier m_Ability2DescID = Localisation.LanguageStringIdentifier.LABEL_UPGRADE_INFO;
        /// <summary>
        /// A negative value means a character joined. Otherwise it is a multiplier such as 1.25,
        /// which the setter turns into 25.
        /// </summary>
        public float m_upgradeNumber = -1.0f;
    }

    /// <summary>
    /// Written by the Properties setter and read by ShowCharacterImage, so it stays Sonic until
    /// Properties is assigned.
    /// </summary>
    private SonicDash.Constants.CharacterDefines.Type m_character = CharacterDefines.Type.Sonic;

    public GameObject m_title;
    public GameObject m_subTitle;
    public GameObject m_AbilityName1;
    public GameObject m_AbilityDesc1;
    public GameObject m_AbilityName2;
    public GameObject m_AbilityDesc2;

    /// <summary>
    /// Filled by the Properties setter rather than in the inspector.
    /// </summary>
    [HideInInspector]
    [DefaultPropertyValue("Sub Title!")]
    public string m_subTitleText = string.Empty;

    [HideInInspector]
    [DefaultPropertyValue("Ability 1 name!")]
    public string m_AbilityTitle1 = string.Empty;

    [HideInInspector]
    [DefaultPropertyValue("Ability 1 description!")]
    public string m_AbilityDescription1 = string.Empty;

    [HideInInspector]
    [DefaultPropertyValue("Ability 2 name!")]
    public string m_AbilityTitle2 = string.Empty;
    [HideInInspector]
    [DefaultPropertyValue("Ability 2 description!")]
    public string m_AbilityDescription2 = string.Empty;

    public DisplayProperties Properties
    {
        set
        {
            // Every assigned object is shown first because the upgrade layout hides three of them.
            // Without this step, a joined-team call made after an upgrade call would leave them
            // hidden.
            if (m_title != null)
            {
                m_title.SetActive(true);
            }
            if (m_subTitle != null)
            {
                m_subTitle.SetActive(true);
            }
            if (m_AbilityName1 != null)
            {
                m_AbilityName1.SetActive(true);
            }
            if (m_AbilityDesc1 != null)
            {
                m_AbilityDesc1.SetActive(true);
            }
            if (m_AbilityName2 != null)
            {
                m_AbilityName2.SetActive(true);
            }
            if (m_AbilityDesc2 != null)
            {
                m_AbilityDesc2.SetActive(true);
            }

            // Resolved once and used as {0} both in the joined subtitle and in the upgrade
            // description.
            string character = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_characterSpriteLabelID);

            // The default -1 takes the joined branch. Any value of 0 or more, including 0 itself,
            // takes the upgrade branch.
            if (value.m_upgradeNumber < 0.0f)
            {
                //CHARACTER JOINED TEAM
                m_subTitleText = Lorsalio.Localisation.HLLanguage.Strings.GetString(Localisation.LanguageStringIdentifier.LABEL_CHARACTER_JOINED_TEAM);
                // The joined-team label takes the character name as its {0} placeholder.
                m_subTitleText = string.Format(m_subTitleText, character);

                m_AbilityTitle1 = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_Ability1NameID);
                m_AbilityDescription1 = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_Ability1DescID);

                m_AbilityTitle2 = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_Ability2NameID);
                m_AbilityDescription2 = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_Ability2DescID);
            }
            else
            {
                // The upgrade layout keeps only the subtitle and the two description objects
                // visible.
                if (m_title != null)
                {
                    m_title.SetActive(false);
                }
                if (m_AbilityName1 != null)
                {
                    m_AbilityName1.SetActive(false);
                }
                if (m_AbilityName2 != null)
                {
                    m_AbilityName2.SetActive(false);
                }

                // The round absorbs float error. For example, 1.15f minus 1 gives 0.1499..., times
                // 100 gives 14.99..., which rounds to 15. A value of 2.0 gives 100.
                float upgradeNumber = value.m_upgradeNumber;

                //NOTE: In the dialog, the upgrade number needs to be converted back to whole number
                upgradeNumber = (Mathf.Round((upgradeNumber - 1.0f) * 100));

                //UPGRADE ABILITY
                if (!value.m_evolve)
                {
                    //This is for regular updgrade
                    m_subTitleText = Lorsalio.Localisation.HLLanguage.Strings.GetString(Localisation.LanguageStringIdentifier.LABEL_ABILITY_UPGRADED);
                    //{0} = Ability Name
                    string abilityName = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_Ability1NameID);

                    // A regular upgrade puts the ability 1 name into the subtitle. The evolve
                    // branch uses its own subtitle ID without formatting.
                    m_subTitleText = string.Format(m_subTitleText, abilityName);
                }
                else
                {
                    //This is for evolve upgrade
                    m_subTitleText = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_subTitleID);
                }

                //{0} = Character Name
                //{1} = %
                m_AbilityDescription1 = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_Ability1DescID);
                // The value is passed as a float, but after rounding it has no fraction, so it
                // prints as a whole number such as 15.
                m_AbilityDescription1 = string.Format(m_AbilityDescription1, character, upgradeNumber);

                //Tip
                m_AbilityDescription2 = Lorsalio.Localisation.HLLanguage.Strings.GetString(Localisation.LanguageStringIdentifier.LABEL_CHARACTER_UPGRADE_TIP);
            }
                    
            // Stored in both branches so that ShowCharacterImage shows the character from the
            // latest properties.
            m_character = value.m_character;
        }
    }

    /// <summary>
    /// Does nothing if this object has no CharacterSpecificContent. Otherwise it applies the
    /// character stored by Properties and refreshes the content.
    /// </summary>
    public void ShowCharacterImage()
    {
        SonicDash.UI.Content.CharacterSpecificContent charcterContent = this.GetComponent<SonicDash.UI.Content.CharacterSpecificContent>();
        if(charcterContent != null)
        {
            charcterContent.SetCharacter(m_character);

            charcterContent.RefreshContent();
        }
    }
}
