using System.Collections; // Needed for Coroutines
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;

using SonicDash.Analytics;
using SonicDash.Inventory;
using SonicDash.Player;
using Lorsalio.Localisation;
using SonicDash.Sprites;
using Sprite = UnityEngine.Sprite;

namespace SonicDash.UI.Content
{
	public class InboxBanner : MonoBehaviour 
	{
		[SerializeField] private Sprite m_defaultPrizeImage;

		[SerializeField] private UnityEvent m_onReset;
		[SerializeField] private UnityEvent m_onClaimed;
		[SerializeField] private UnityEvent m_onShowPrize1;
		[SerializeField] private UnityEvent m_onShowPrize2;
		[SerializeField] private UnityEvent m_onShowPrize3;
		[SerializeField] private UnityEvent m_onShowPrize4;
		[SerializeField] private UnityEvent m_onShowPrize5;
		
		[SerializeField] private InboxPrizeIcon[] m_prizeIcons;

		[SerializeField] private float m_showPrizeStartDelay = 1.0f;
		[SerializeField] private float m_showPrizeDelay = 0.5f;
		
		// The structure of the inbox holds main item details first, flattens the collection of prizes
		// down to individual numbers (such as 50 rings). The purpose of this solution is to
		// be able to show a series of sudden rewards going into the players inventory such as "you just opened the box and got 50 rings".
		// The success banner presents each individual prize (such as the ring prize) then flicking it off to be replaced with another item and its amount.
		
		[SerializeField] private InboxManager.InboxItem m_myItem;
		private bool m_setup = false;
		/// <summary>
		/// Count of prize icons filled by the last claim, at most five of them are revealed.
		/// </summary>
		private int m_numPrizes; // Set with the number of prize icons needed.
		
		public string TitleString
		{
			get 
			{ 
				// Until Setup runs, placeholder values are returned so the banner still previews
				// in the editor.
				if( m_setup == false )
				{
					return "Title String";
				}
				
				return m_myItem.GetTitleString();
			}
			
			// These setters do nothing; the values are always worked out from the item.
			set { }
		}
		
		public string DescriptionString
		{
			get 
			{ 
				if( m_setup == false )
				{
					return "Description String";
				}
				
				return m_myItem.GetDescriptionString();
			}
			
			set { }
		}
		
		public bool HasPrize
		{
			get 
			{ 
				if( m_setup == false )
				{
					return true; // For demo purposes only incase run in editor
				}
				
				return ( m_myItem.ProductId != null && m_myItem.ProductId.Length > 0);
			}
			
			set { }
		}
		
		public Sprite PrizeImage
		{
			get 
			{ 
				if( m_setup == true && PrizeManager.Instance != null )
				{
					return PrizeManager.Instance.ProductIdToPrizeImage( m_myItem.ProductId );
				}
				
				return m_defaultPrizeImage;
			}

			set { }
		}
		
		public string PrizeString
		{
			get 
			{ 
				if( m_setup == true  && PrizeManager.Instance != null  )
				{
					return PrizeManager.Instance.ProductIdToPrizeText( m_myItem.ProductId );
				}
				
				return "Prize String";
			}

			set { }
		}

		public bool HasPrizeImage
		{
			get
			{
				return PrizeImage != null;
			}

			set { }
		}

		public void Setup( InboxManager.InboxItem theItem )
		{
			// Reset runs before the item is stored, so listeners clean up the previous item's
			// display.
			m_onReset.Invoke();
			
			m_myItem = theItem;
			gameObject.SetActive( true );
			m_setup = true;
		}

		//-----------------------------------------------------------------------
		// Methods bound to button clicks.
		//-----------------------------------------------------------------------
		public void ClaimPrize()
		{
			m_onClaimed.Invoke();
			
			// The prize log read below is expected to hold the rewards from this claim.
			InboxManager.Instance.ClaimPrize( m_myItem );

			int prizeIndex = 0;
			
			for( int i = 0; i < PrizeManager.Instance.PrizeLog.Count; i++ )
			{
				// Source prize entries
				string prodID = PrizeManager.Instance.PrizeLog[i].ProductId;
				PrizeManager.Type type = PrizeManager.Instance.ProductIdToRewardType(prodID);
				if( type == PrizeManager.Type.XP )
				{
					HLEventDispatch.GenerateEvent( "OnPauseXP", true);
				}
				// Prize boxes take no icon themselves; only their contents get one.
				if( PrizeBoxManager.Instance.IsProductPrizeBox( prodID ) == false && prizeIndex < m_prizeIcons.Length )
				{
					// One icon per prize; prizes beyond the available icons are not shown.
					m_prizeIcons[ prizeIndex ].PrizeType = type;
					if( type == PrizeManager.Type.Sprite )
					{
						// Sprite prizes carry a SpriteInstance as their metadata and show its name
						// instead of a quantity.
						SpriteInstance instance = (SpriteInstance)PrizeManager.Instance.PrizeLog[i].Context.Metadata;
						m_prizeIcons[ prizeIndex ].PrizeText = Lorsalio.Localisation.HLLanguage.Strings.GetString(instance.Parent.NameStringIdentifier);
						m_prizeIcons[ prizeIndex ].SpriteWon = instance;
					}
					else
					{
						m_prizeIcons[ prizeIndex ].PrizeText = PrizeManager.Instance.PrizeLog[i].Quantity.ToString();
					}
					m_prizeIcons[ prizeIndex ].Refresh();
					prizeIndex++;
				}
			}

			Telemetry.A11_MysteryBoxOpened();

			m_numPrizes = prizeIndex;

			if( m_numPrizes != 0 )
			{
				// With no prizes no reveal starts, so the claimed event is the only feedback.
				StartCoroutine( ShowPrizes() );
			}
		}

		/// <summary>
		/// Reveals prizes one by one; any count above four still shows only five.
		/// </summary>
		IEnumerator ShowPrizes()
		{
			yield return new WaitForSeconds( m_showPrizeStartDelay );

			m_onShowPrize1.Invoke();
			if( m_numPrizes == 1 )
			{
				yield break;
			}
			yield return new WaitForSeconds( m_showPrizeDelay );

			m_onShowPrize2.Invoke();
			if( m_numPrizes == 2 )
			{
				yield break;
			}
			yield return new WaitForSeconds( m_showPrizeDelay );

			m_onShowPrize3.Invoke();
			if( m_numPrizes == 3 )
			{
				yield break;
			}
			yield return new WaitForSeconds( m_showPrizeDelay );

			m_onShowPrize4.Invoke();
			if( m_numPrizes == 4 )
			{
				yield break;
			}
			yield return new WaitForSeconds( m_showPrizeDelay );

			m_onShowPrize5.Invoke();

		}
		
		public void ShowMessage()
		{
			if( (MenuPageIdentifier)m_myItem.MenuPage != MenuPageIdentifier.None )
			{
				MenuSystem.Instance.MoveToPage( (MenuPageIdentifier)m_myItem.MenuPage );
			}
			else
			{

				// This needs an InboxMessageBox in the scene before the dialog opens.
				InboxMessageBox dm = FindObjectOfType<InboxMessageBox>();
				dm.MessageTitle = m_myItem.GetTitleString();
				dm.MessageBody = m_myItem.GetDescriptionString();
				DialogSystem.Instance.ShowPage( DialogPageIdentifier.inbox_message );
			}
			// Reading the message also claims the item, whichever page it opened.
			InboxManager.Instance.ClaimPrize( m_myItem );
		}
	}
}
