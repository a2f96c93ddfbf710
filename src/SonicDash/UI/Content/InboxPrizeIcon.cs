using Lorsalio.Localisation;
using SonicDash.Inventory;
using SonicDash.Sprites;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.UI.Converters;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// Shows one inbox prize as a single icon plus label; callers set PrizeType, PrizeText and
	/// SpriteWon before calling Refresh.
	/// </summary>
	public class InboxPrizeIcon : MonoBehaviour
	{
		[SerializeField] GameObject m_goldRingIcon;
		[SerializeField] GameObject m_redRingIcon;
		[SerializeField] GameObject m_spriteIcon;
		[SerializeField] GameObject m_xpIcon;
		[SerializeField] GameObject m_vipIcon;
		
		public SpriteInstance SpriteWon { get; set; }
		public PrizeManager.Type PrizeType { get; set; }
		public string PrizeText { get; set; }

		void OnEnable()
		{
			if(PrizeType == PrizeManager.Type.XP)
			{
				HLEventDispatch.GenerateEvent("OnPauseXP", false);
			}
		}

		/// <summary>
		/// 	Refreshes the visibility of the prize icons and it's associated text label based on the inbox item's
		/// 	prize type.
		/// </summary>
		public void Refresh()
		{	
			// Reset visibility of all icons.
			m_goldRingIcon.SetActive(false);
			// All icons are hidden first so a reused item never keeps the icon of its previous
			// prize type; a type with no case below ends up with no icon shown.
			m_redRingIcon.SetActive(false);
			m_spriteIcon.SetActive(false);
			m_xpIcon.SetActive(false);
            m_vipIcon.SetActive(false);
            // Toggle active state depending on prize type.
            switch (PrizeType)
			{
			case PrizeManager.Type.Ring:
				ActivateAndSetLabel(m_goldRingIcon, PrizeText);
			    break;
			case PrizeManager.Type.RedRing:
				ActivateAndSetLabel(m_redRingIcon, PrizeText);
			    break;
			case PrizeManager.Type.Sprite:
				// SpriteImageSelector is optional; without it the sprite icon still shows, but
				// with whatever image it already had.
				SpriteImageSelector selector = GetComponent<SpriteImageSelector>();
				if (selector != null)
				{
					selector.SetSprite(SpriteWon, true);
				}
				ActivateAndSetLabel(m_spriteIcon, PrizeText);
				break;
			case PrizeManager.Type.XP:
				ActivateAndSetLabel(m_xpIcon, PrizeText);
				break;
            case PrizeManager.Type.VipMode:
                ActivateAndSetLabel(m_vipIcon, PrizeText);
                break;
            }
		}

		/// <summary>
		/// 	Activates the provided icon object, and sets its associated text label to be the given text identifier.
		/// </summary>
		/// <param name="icon">The icon <see cref="UnityEngine.GameObject"/>.</param>
		/// <param name="text">The text to set the <see cref="HLLocalisedString"/> or <see cref="UnityEngine.UI.Text"/> to.</param>
		void ActivateAndSetLabel(GameObject icon, string text)
		{
			icon.SetActive(true);
			// Find icon's text label component: localised string has priority over regular text.
			HLLocalisedString[] localisations = icon.GetComponentsInChildren<HLLocalisedString>(true);

			if (localisations != null && localisations.Length > 0)
			{
				// Both calls are made so the text applies whether or not the localised string has
				// already run its start-up formatting.
				localisations[0].FormatStringOnStart(text);
				localisations[0].FormatString(text);
			}
			else
			{
				// Only the first Text found is set, inactive children included; if there is none
				// the icon shows with no label.
				Text[] textComponents = icon.GetComponentsInChildren<Text>(true);
				if (textComponents != null && textComponents.Length > 0)
				{
					textComponents[0].text = text;
				}
			}
		}
	}
}
