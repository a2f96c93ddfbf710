/*
 * Opens the sprite inventory popup: finds the first DialogSpriteInventory in the scene, loads the
 * given properties into it, then shows the page. Without one, nothing opens.
 */
using UnityEngine;

namespace SonicDash.UI
{
    public class DialogSpriteInventoryHelper : MonoBehaviour
    {
        public static void OpenDialogSpriteInventory(DialogSpriteInventory.DisplayProperties displayProperties)
        {
            DialogSpriteInventory displayPropertyScript = GameObject.FindObjectOfType<DialogSpriteInventory>();
            
            if (displayPropertyScript != null)
            {
                displayPropertyScript.Properties = displayProperties;
                DialogSystem.Instance.ShowPage(DialogPageIdentifier.sprite_inventory_popups);
            }
        }
    }
}
