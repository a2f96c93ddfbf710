/*
 * A dialog page holding one pending purchase callback: SetPurchase stores it, and both buttons
 * close the page before calling it with true or false.
 */
using SonicDash.Inventory;
using SonicDash.Analytics;
using Lorsalio.Localisation;
using UnityEngine.UI;

namespace SonicDash.UI
{
	public class PurchaseDialog : DialogPage
	{
		public delegate void PurchaseDelegate(bool confirm);

		private PurchaseDelegate m_callback; 

		public void SetPurchase(PurchaseDelegate callback)
		{
			m_callback = callback;
		}

		public void ConfirmPurchase()
		{
			Close();
			// m_callback is called without a null check, so SetPurchase must have run before
			// either button is used.
			m_callback(true);
		}

		public void CancelPurchase()
		{
			Close();
			m_callback(false);
		}
	}
}
