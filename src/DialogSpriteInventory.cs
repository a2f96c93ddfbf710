/*
 * Shows a confirmation popup for a sprite, slot or row. A caller fills a DisplayProperties object
 * and assigns it to Properties, which copies every value into private fields and redraws the popup
 * at once. The mode decides which of three inspector events fires. The stored callback runs only
 * when OnConfirmed is called.
 */
using UnityEngine;

public class DialogSpriteInventory : MonoBehaviour
{
	public delegate void ConfirmOperation();
	
	public enum Mode
	{
		SlotConfirmation = 0,
		RowConfirmation = 1,
		SpriteConfirmation = 2,
	}

	public SonicDash.UI.PropertyReference m_spriteConfirmationLabel;
	public SonicDash.UI.PropertyReference m_spriteImage;
	public SonicDash.UI.PropertyReference m_spriteLevelContent;
	public SonicDash.UI.PropertyReference m_spriteLevel;
	public SonicDash.UI.PropertyReference m_spriteName;
    public SonicDash.UI.PropertyReference m_spriteAbility;
	public SonicDash.UI.PropertyReference m_spriteSalePrice;
	public UnityEngine.Events.UnityEvent m_OnEnableSpriteConfirm;
	public UnityEngine.Events.UnityEvent m_OnEnableSlotConfirm;
	public UnityEngine.Events.UnityEvent m_OnEnableRowConfirm;


	public class DisplayProperties
	{
		public ConfirmOperation m_confirmationCallback;
		public Mode m_displayMode;
		public int m_price;
		public Sprite m_image;
		public int m_level;
		public int m_row;
		public string m_name;
		public string m_ability;
		public int m_salePrice;
	}

	private ConfirmOperation m_confirmCallback;
	private Mode m_displayMode;
	private int m_price;
	private Sprite m_image;
	private int m_level;
	private int m_salePrice;
	/// <summary>
	/// Only copied value readable from outside; it is set solely through Properties.
	/// </summary>
	public int m_row {get; private set;}
	private string m_name = string.Empty;
	private string m_ability = string.Empty;

	public void OnConfirmed()
	{
		// Precondition: Properties must have been assigned with a non-null callback first, because
		// the delegate is invoked without a check.
		m_confirmCallback();
	}

	public DisplayProperties Properties
	{
		set
		{
			m_confirmCallback = value.m_confirmationCallback;
			m_displayMode = value.m_displayMode;
			m_price = value.m_price;
			m_image = value.m_image;
			m_level = value.m_level;
			m_row = value.m_row;
			m_name = value.m_name;
			m_ability = value.m_ability;
			m_salePrice = value.m_salePrice;
			// The redraw happens at assignment time, so the popup already holds the new values by
			// the time any page showing it opens.
			UpdateDisplayMode();
		}
	}

	private void UpdateDisplayMode()
	{
		switch(m_displayMode)
		{
		case Mode.SlotConfirmation:
			m_OnEnableSlotConfirm.Invoke();
			break;
		case Mode.RowConfirmation:
			m_OnEnableRowConfirm.Invoke();
			break;
		case Mode.SpriteConfirmation:
			m_OnEnableSpriteConfirm.Invoke();
			break;
		}

		// The price goes into the localised label's format arguments on its host object, not into
		// its text directly.
		if(m_spriteConfirmationLabel != null)
		{
			Lorsalio.Localisation.HLLocalisedString localis = m_spriteConfirmationLabel.target.gameObject.GetComponent<Lorsalio.Localisation.HLLocalisedString>();
			localis.FormatStringOnStart(m_price);
		}

		m_spriteImage.Set(m_image);

		// A level of 0 means no level. The whole level block is hidden and m_spriteLevel keeps its
		// old value. Any other value shows the block with the number.
		if(m_level == 0)
		{
			m_spriteLevelContent.Set(false);
		}
		else
		{
			m_spriteLevelContent.Set(true);
			m_spriteLevel.Set(m_level);
		}

		m_spriteName.Set(m_name);
		m_spriteAbility.Set(m_ability);
		m_spriteSalePrice.Set(m_salePrice);
	}
}
