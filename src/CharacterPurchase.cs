/*
 * Fills localised purchase prompt strings from the CharacterUnLocks singleton's current purchase
 * character and cost, and forwards buy and cancel actions to that singleton. Each formatted field
 * takes its format string from HLLanguage by identifier, with either the character or the cost as
 * the single argument, while m_characterCost holds the bare cost number. The fields are only set
 * by RefreshTextFields, so it has to run again whenever the current purchase character or cost
 * changes.
 */
using UnityEngine;


public class CharacterPurchase : MonoBehaviour
{
    #region inspector

    [DefaultPropertyValue("Buy [character_name] for")]
    [HideInInspector] public string m_characterTitle              = string.Empty;
    [HideInInspector][DefaultPropertyValue("1234")] public string m_characterCostQuestionMark  = string.Empty;
    [HideInInspector][DefaultPropertyValue("1234")] public string m_characterCost              = string.Empty;
    [HideInInspector][DefaultPropertyValue("[character_name] has joined your team")] public string m_characterJoinedTeam      = string.Empty;

    #endregion

    #region public interface
    
    public void RefreshTextFields()
    {
        // character menus refresh
        m_characterTitle            = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString( Lorsalio.Localisation.LanguageStringIdentifier.LABEL_PURCHASE_CHARACTER_1), SonicDash.Inventory.CharacterUnLocks.Instance.CurrentPurchaseCharacter);
        m_characterCostQuestionMark = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString( Lorsalio.Localisation.LanguageStringIdentifier.LABEL_PURCHASE_CHARACTER_2), SonicDash.Inventory.CharacterUnLocks.Instance.CurrentCharacterCost);
        m_characterCost             = SonicDash.Inventory.CharacterUnLocks.Instance.CurrentCharacterCost.ToString(); ;
        m_characterJoinedTeam       = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString( Lorsalio.Localisation.LanguageStringIdentifier.LABEL_PURCHASE_JOINED_TEAM), SonicDash.Inventory.CharacterUnLocks.Instance.CurrentPurchaseCharacter);
    }

    public void CancelPurchaseCharacter()
    {
        SonicDash.Inventory.CharacterUnLocks.Instance.CancelPurchaseCharacter();
    }

    public void PurchaseCharacter()
    {
        // Buys CharacterUnLocks' own current purchase character and passes true, whereas
        // CharacterSelectPage.PurchaseCharacter passes false for the selected slot's character.
        SonicDash.Inventory.CharacterUnLocks.Instance.PurchaseCharacter( SonicDash.Inventory.CharacterUnLocks.Instance.CurrentPurchaseCharacter, true );
    }

    #endregion
}
