/*
 * Dialog page telling the player they do not have enough rings or red star rings. SetPurchase must
 * be called first: it stores the product and the completion callback, then sets up the page. That
 * covers which buy button shows, which bundle image and description match the product, and whether
 * the title and info texts use red-ring or ring wording. The properties give the UI text read from
 * the stored product. ConfirmPurchase closes the page and asks the vendor to buy the product,
 * passing the result to the callback. CancelPurchase closes it and reports false.
 */
using System;
using UnityEngine;
using Lorsalio;
using Lorsalio.Localisation;
using UnityEngine.UI;
using System.Collections.Generic;
using SonicDash.UI.Content;

namespace SonicDash.UI
{
	public class CurrencyShortfallDialog : DialogPage
	{
		public delegate void OnCurrencyShortfallComplete(bool success);

		VendorProduct			m_product;
		OnCurrencyShortfallComplete m_callback;
		string m_descriptionId;
		bool m_bBuyingRedRings;

		[SerializeField]
		GameObject m_buyWithRedRings;

		[SerializeField]
		GameObject m_buyWithMoney;

		[SerializeField]
		Text m_titleText;

		[SerializeField]
		Text m_infoText;

		[SerializeField]
		List<GameObject> m_bundleImages = new List<GameObject>();


		public void SetPurchase( VendorProduct product, OnCurrencyShortfallComplete callback )
		{
			m_product = product;
			m_callback = callback;

			if ( m_buyWithRedRings != null )
			{
				bool showIt = false;

				if ( m_product.PurchaseType == VendorProduct.ProductType.InGame )
				{
					int outCost;
					VendorProduct.ProductCost.Type outType;
					// The cost at index 0 decides: the red-ring button shows only for an in-game
					// product priced in red star rings.
					m_product.CalculateCost( 0, out outCost, out outType );
					if ( outType == VendorProduct.ProductCost.Type.RedStarRings )
					{
						showIt = true;
					}
				}

				m_buyWithRedRings.SetActive( showIt );
			}

			if ( m_buyWithMoney != null )
			{
				// The money button shows only for in-app purchase products.
				m_buyWithMoney.SetActive( m_product.PurchaseType == VendorProduct.ProductType.InAppPurchase );
			}

			// Cleared so that a previous product's description does not survive when no bundle
			// image matches; Description then returns an empty string.
			m_descriptionId = null;

			// Show only the bundle images that match the product id
			if ( m_bundleImages != null && m_bundleImages.Count > 0 )
			{
				for ( int i = 0; i < m_bundleImages.Count; ++i )
				{
					if ( m_bundleImages[ i ] != null )
					{
						var careFairSpriteResource = m_bundleImages[ i ].GetComponent< RingStoreItem >();
						if ( careFairSpriteResource != null )
						{
							// Every image whose ProductId differs is hidden. If several images
							// match, the description of the last one wins.
							m_bundleImages[ i ].SetActive( careFairSpriteResource.ProductId == m_product.ProductID );
							if( careFairSpriteResource.ProductId == m_product.ProductID )
							{
								m_descriptionId = careFairSpriteResource.ProductDescription;
							}
						}
					}
				}
			}

			m_bBuyingRedRings = false;
			// A product reported as containing RedStarRings switches the title, info and contents
			// texts to red-ring wording.
			if ( m_product.ContainsItems( "RedStarRings", 1 ) )
			{
				m_bBuyingRedRings = true;
			}

			if ( m_titleText != null )
			{
				if ( m_bBuyingRedRings )
				{
					m_titleText.text = HLLanguage.Strings.GetString( LanguageStringIdentifier.LABEL_NOT_ENOUGH_RED_STAR_RINGS );
				}
				else
				{
					m_titleText.text = HLLanguage.Strings.GetString( LanguageStringIdentifier.LABEL_NOT_ENOUGH_RINGS );
				}
			}

			if ( m_infoText != null )
			{
				if ( m_bBuyingRedRings )
				{
					m_infoText.text = HLLanguage.Strings.GetString( LanguageStringIdentifier.LABEL_BUY_RED_STAR_RING_PACK );
				}
				else
				{
					m_infoText.text = HLLanguage.Strings.GetString( LanguageStringIdentifier.LABEL_BUY_RING_PACK );
				}
			}
		}

		/// <summary>
		/// The setter discards assigned values. The getter returns 0 until SetPurchase has stored a
		/// product.
		/// </summary>
		public int RedRings
		{
			get
			{
				if ( m_product != null )
				{				
					return m_product.GetQuantityOfItem( "RedStarRings" );
				}
				return 0; 
			}
			set
			{
			}
		}
		
		/// <summary>
		/// As with RedRings, writes are ignored and the value comes only from the stored product's
		/// GoldRings quantity.
		/// </summary>
		public int Rings
		{
			get
			{
				if ( m_product != null )
				{				
					return m_product.GetQuantityOfItem( "GoldRings" );
				}
				return 0; 
			}
			set
			{
			}
		}		
		public string Price
		{
			get
			{
				if ( m_product != null )
				{
					return m_product.GetFormattedCost( 0 );
				}
				return "Boom";
			}
			set
			{
			}
		}

		public string Description
		{
			get
			{
				// Looks up the description id of the matched bundle image. It is empty when no
				// image matched or the string table is not loaded.
				if ( m_descriptionId != null && HLLanguage.Strings != null )
				{
					return HLLanguage.Strings.GetString( m_descriptionId );
				}
				return string.Empty;
			}

			set 
			{}
		}

		public string Contents
		{
			get
			{
				if ( HLLanguage.Strings != null )
				{
					// Picks the red-ring or ring format string and quantity to match
					// m_bBuyingRedRings, then formats the quantity into the string as argument
					// {0}.
					string contentFormatString = HLLanguage.Strings.GetString( m_bBuyingRedRings ? LanguageStringIdentifier.RED_STAR_RING_CONTENT_FORMAT_STRING : LanguageStringIdentifier.RING_CONTENT_FORMAT_STRING );

					int quantity = m_product.GetQuantityOfItem( m_bBuyingRedRings ? "RedStarRings" : "GoldRings" );

					return string.Format( contentFormatString, quantity );
				}
				return "11 Red Rings";
			}

			set
			{}
		}

		public void ConfirmPurchase()
		{
			// The page closes before the purchase starts, so the vendor flow runs with this dialog
			// already closed.
			Close();
			if ( m_product != null )
			{
				Vendor.PurchaseContext purchaseContext = new Vendor.PurchaseContext( m_product.ProductID );
				purchaseContext.IsAutoSuggestedPurchase = true;
				purchaseContext.PromptWhenShortOfFunds = true;
				Vendor.Instance.AttemptPurchase( purchaseContext, (bool success, PlayerStateWriter w, Vendor.VendorContext _purchaseContext) =>
					{
						// This compares against m_product as it stands when the vendor responds.
						// The callback receives the success flag only for a matching product, and
						// the handler returns true either way.
						if ( _purchaseContext.ProductID == m_product.ProductID )
						{
							if ( m_callback != null )
							{
								m_callback.Invoke( success );
							}
						}
						return true;
					} );
			}
		}

		public void CancelPurchase()
		{
			Close();
			if ( m_callback != null )
			{
				// Cancelling always reports failure to the stored callback, if one was given.
				m_callback.Invoke( false );
			}
		}
	}
}
