/*
 * Debug panel that steps through character types and raises or lowers the selected character's
 * upgradable ability level. Awake wires the buttons to their handlers and starts on Sonic. Each
 * handler changes m_selectedCharacter or the level and then calls RefreshTextFields, so the labels
 * follow the shared selection.
 */
using SonicDash;
using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.Utils;
using UnityEngine;
using UnityEngine.UI;

public class AbilitiesDebugHandler : MonoBehaviour
{
	[SerializeField]
	private Button m_decreaseAbility;

	[SerializeField]
	private Button m_increaseAbility;

	[SerializeField]
	private Button m_toggleSlot1;

	[SerializeField]
	private Button m_toggleSlot2;

	[SerializeField]
	private Text m_selectedCharacterText;

	[SerializeField]
	private Text m_UpgradableLevelText;

	[SerializeField]
	private Text m_BonusSlot1StatusText;

	[SerializeField]
	private Text m_BonusSlot2StatusText;

	/// <summary>
	/// The character being shown and edited. Only the two character buttons change it, and the
	/// level buttons read it.
	/// </summary>
	private CharacterDefines.Type m_selectedCharacter;

	[SerializeField]
	private Button m_decreaseChar;

	[SerializeField]
	private Button m_increaseChar;

	protected virtual void Awake()
	{
		m_decreaseAbility.onClick.AddListener(OnDecreaseUpgradableClicked);
		m_increaseAbility.onClick.AddListener(OnIncreaseUpgradableClicked);
		m_toggleSlot1.onClick.AddListener(OnToggleSlot1Clicked);
		m_toggleSlot2.onClick.AddListener(OnToggleSlot2Clicked);
		m_decreaseChar.onClick.AddListener(OnDecreaseCharClicked);
		m_increaseChar.onClick.AddListener(OnIncreaseCharClicked);
		m_selectedCharacter = CharacterDefines.Type.Sonic;
		RefreshTextFields();
	}

	private void OnIncreaseCharClicked()
	{
		// AdjustValue wraps past the last enum index back to index 0.
		m_selectedCharacter = EnumUtilities.AdjustValue(m_selectedCharacter, 1);
		RefreshTextFields();
	}

	private void OnDecreaseCharClicked()
	{
		// From Sonic, the selection jumps to the enum count and steps down one, landing on the
		// last index; for example, a count of 6 gives index 5.
		if (m_selectedCharacter == CharacterDefines.Type.Sonic)
		{
			m_selectedCharacter = (CharacterDefines.Type)EnumUtilities.GetCount<CharacterDefines.Type>();
			m_selectedCharacter--;
		}
		else
		{
			m_selectedCharacter = EnumUtilities.AdjustValue(m_selectedCharacter, -1);
		}
		RefreshTextFields();
	}

	private void OnIncreaseUpgradableClicked()
	{
		if (MonoSingleton<CharacterAbilityLevels>.Instance != null)
		{
			// The writer scope groups the level change into one labelled player-state write.
			using (PlayerStateWriter playerStateWriter = new PlayerStateWriter("Increase Upgrade"))
			{
				MonoSingleton<CharacterAbilityLevels>.Instance.UpgradableLevel_Increase(playerStateWriter, m_selectedCharacter);
				RefreshTextFields();
			}
		}
	}

	private void OnDecreaseUpgradableClicked()
	{
		if (MonoSingleton<CharacterAbilityLevels>.Instance != null)
		{
			using (PlayerStateWriter playerStateWriter = new PlayerStateWriter("Decrease Upgrade"))
			{
				MonoSingleton<CharacterAbilityLevels>.Instance.UpgradableLevel_Decrease(playerStateWriter, m_selectedCharacter);
				RefreshTextFields();
			}
		}
	}

	private void RefreshTextFields()
	{
		// Without the CharacterAbilityLevels singleton, no label is touched and the panel keeps
		// its previous text.
		if (MonoSingleton<CharacterAbilityLevels>.Instance != null)
		{
			m_selectedCharacterText.text = m_selectedCharacter.ToString();
			m_UpgradableLevelText.text = MonoSingleton<CharacterAbilityLevels>.Instance.GetUpgradableLevel(m_selectedCharacter).ToString();
			// Both bonus slot labels always get this same fixed message.
			string text = "No bonus ability found";
			m_BonusSlot1StatusText.text = text;
			m_BonusSlot2StatusText.text = text;
		}
	}

	private void OnToggleSlot1Clicked()
	{
	}

	private void OnToggleSlot2Clicked()
	{
	}
}
