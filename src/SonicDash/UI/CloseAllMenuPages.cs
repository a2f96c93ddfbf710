using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// Calls the MenuSystem's CloseAllPages method, allowing this action to be invoked from within the editor.
    /// Example Action: Close all menu pages.
    /// </summary>
    [AddComponentMenu("Boom UI/Navigation/Close All Menu Pages")]
    public class CloseAllMenuPages : MonoBehaviour 
    {
        /// <summary>
        /// Calls the Menu System's CloseAllPages method.
        /// </summary>
        public void CloseAllPages()
        {
            // Gives editor-wired events, such as button clicks, a target for closing every menu
            // page.
            MenuSystem.Instance.CloseAllPages();
        }
    }
}
