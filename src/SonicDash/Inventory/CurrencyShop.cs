/*
 * Runs a ring purchase from button press to store payment. BuyRings remembers the pressed
 * PurchaseButton and opens the confirmation dialog with ConfirmPurchase as its callback.
 * ConfirmPurchase asks the Vendor to buy that button's product, and ConfirmPayment gets the result
 * and drops the remembered button. Separately, SetPurchaseRequirements and FindBestPurchase pick
 * the pack that covers a ring shortfall with the least surplus.
 */
using SonicDash.Constants;
using SonicDash.UI;
using Lorsalio.Localisation;
using UnityEngine;
using Lorsalio;

namespace SonicDash.Inventory
{
	public class CurrencyShop : MonoSingleton<CurrencyShop>
	{
		[System.Serializable]
		public class PurchaseData
		{
			public int m_redRings;
			public int m_rings;
		}

		/// <summary>
		/// Pack list filled in the inspector; FindBestPurchase returns an index into it.
		/// </summary>
		public PurchaseData[] m_purchaseItems;
		private int m_requiredRings;
		private int m_requiredRedRings;

		/// <summary>
		/// Pending button between BuyRings and ConfirmPayment. Only one purchase can be pending,
		/// and a second BuyRings overwrites it.
		/// </summary>
		private PurchaseButton m_purchaseToConfirm;

		public void BuyRings(PurchaseButton button)
		{
			m_purchaseToConfirm = button;
			PurchaseHelper.ShowConfirmation(ConfirmPurchase);
		}

		/// <summary>
		/// On cancel the pending button is left in place until the next BuyRings replaces it.
		/// </summary>
		public void ConfirmPurchase(bool confirm)
		{
			if (!confirm)
			{
				return;
			}

			Vendor.Instance.AttemptPurchase(m_purchaseToConfirm.ProductID, 0, false, ConfirmPayment);
		}

		/// <summary>
		/// Returns true on every path: a failed payment and a missing pending button both leave
		/// without changes, and success clears the pending button.
		/// </summary>
		public bool ConfirmPayment(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
		{
			if (!success)
			{
				return true;
			}

			if (m_purchaseToConfirm == null)
			{
				return true;
			}
			
			
			m_purchaseToConfirm = null;
			return true;
		}

		public void SetPurchaseRequirements(int rings, int redRings)
		{
			m_requiredRings = rings;
			m_requiredRedRings = redRings;
		}

		public void ClearPurchaseRequirements()
		{
			m_requiredRings = 0;
			m_requiredRedRings = 0;
		}

		/// <summary>
		/// Example: needing 100 rings and 5 red rings, with packs {50 rings, 10 red}, {200, 5} and
		/// {500, 20}. The first pack is short of rings, the second scores 100+0=100 and the third
		/// 400+15=415, so index 1 wins. Because the comparison is strict less-than, a tie keeps the
		/// earlier pack.
		/// </summary>
		public int FindBestPurchase()
		{
			int bestPurchase = 0;
			int bestDelta = int.MaxValue;
			for (int i=0; i<m_purchaseItems.Length; ++i)
			{
				if (m_purchaseItems[i].m_rings >= m_requiredRings && m_purchaseItems[i].m_redRings >= m_requiredRedRings)
				{
					int delta = (m_purchaseItems[i].m_rings - m_requiredRings) + (m_purchaseItems[i].m_redRings - m_requiredRedRings);
					if (delta < bestDelta)
					{
						bestPurchase = i;
						bestDelta = delta;
					}
				}
			}

			// If no pack covers both needs, or the list is empty, this stays 0, which looks the
			// same as the first pack winning.
			return bestPurchase;
		}
	}
}
