/*
 * Static entry points that open the DialogSystem's purchase confirmation page. Each one finds the
 * scene's PurchaseDialog with FindObjectOfType and does nothing when there is none, so the
 * callback is then never called. CurrencyShop uses ShowConfirmation, which goes through the
 * callback-only overload; that overload gives the callback to the dialog before showing the page.
 */
using SonicDash.Analytics;
using SonicDash.Constants;
using Lorsalio.Localisation;
using SonicDash.UI;
using UnityEngine;

namespace SonicDash.Inventory
{
    public class PurchaseHelper : MonoBehaviour
    {
		public static void ShowConfirmation(PurchaseDialog.PurchaseDelegate func)
		{
			PurchaseHelper.ShowPurchaseConfirmation(func);
		}

		public static void ShowPurchaseConfirmation(PurchaseDialog.PurchaseDelegate func)
		{
			PurchaseDialog dialog = FindObjectOfType<PurchaseDialog>();
			if (dialog != null)
			{
				dialog.SetPurchase(func);
				DialogSystem.Instance.ShowPage(DialogPageIdentifier.purchaseconfirmation);
			}
		}

        /// <summary>
        /// Shows the page at once instead of queuing it.
        /// </summary>
        public static void ShowPurchaseConfirmation(purchaseType currency, int value, PurchaseDialog.PurchaseDelegate func)
        {
            ShowPurchaseConfirmation(currency, value, func, false);
        }

        /// <summary>
        /// Does not pass func to the dialog, so the dialog answers through whatever callback it
        /// already holds. A Zero currency skips the page and confirms at once. Otherwise, enqueue
        /// puts the page after the current one instead of showing it now.
        /// </summary>
        public static void ShowPurchaseConfirmation(purchaseType currency, int value, PurchaseDialog.PurchaseDelegate func, bool enqueue)
        {
            PurchaseDialog dialog = FindObjectOfType<PurchaseDialog>();
            if (dialog != null)
            {
	            if (currency != purchaseType.Zero)
	            {
		            if (enqueue)
		            {
			            DialogSystem.Instance.EnqueuePageAfterCurrent(DialogPageIdentifier.purchaseconfirmation);
		            }
		            else
		            {
			            DialogSystem.Instance.ShowPage(DialogPageIdentifier.purchaseconfirmation);
		            }
	            }
	            
	            if (currency == purchaseType.Zero)
	            {
		            dialog.ConfirmPurchase();
	            }
            }
        }
    }
}
