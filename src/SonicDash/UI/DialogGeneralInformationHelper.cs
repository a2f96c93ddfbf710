/*
 * Opens the shared general information page. It finds an active DialogGeneralInformation in the
 * scene, loads the given properties into it and sets up the confirmation area. It then shows the
 * page at once or queues it after the current page. When no dialog object is found, nothing
 * happens.
 */
using Lorsalio.Localisation;
using UnityEngine;

namespace SonicDash.UI {
    public class DialogGeneralInformationHelper : MonoBehaviour {

        public static void OpenDialogGeneralInformation(DialogGeneralInformation.DisplayProperties displayProperties, bool enqueue = false) {
            DialogGeneralInformation dialog = FindObjectOfType<DialogGeneralInformation>();

            if (dialog != null) {
                dialog.Properties = displayProperties;
                dialog.PrepareToShow();

                if (enqueue) {
                    DialogSystem.Instance.EnqueuePageAfterCurrent(DialogPageIdentifier.general_information);
                }else {
                    DialogSystem.Instance.ShowPage(DialogPageIdentifier.general_information);
                }
            }
        }
            
    }

}
