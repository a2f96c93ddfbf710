/*
 * Static entry point that finds an active DialogConfirmedPurchase in the scene, fills it with the
 * given properties and queues the upgrade-confirm page. If no dialog is found, nothing is shown or
 * queued.
 */
using UnityEngine;

namespace SonicDash.UI
{
    public class DialogConfirmedPurchaseHelper : MonoBehaviour
    {
        public static void OpenDialogConfirmedPurchase(DialogConfirmedPurchase.DisplayProperties displayProperties)
        {
            //Give the dialog to fill in the correct characters
            DialogConfirmedPurchase dialog = FindObjectOfType<DialogConfirmedPurchase>();
            if (dialog != null)
            {
                dialog.Properties = displayProperties;
                // Properties is assigned before the page is queued, so the page opens with its
                // strings already filled.
                DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.upgrade_confirm);
            }
        }
    }
}
