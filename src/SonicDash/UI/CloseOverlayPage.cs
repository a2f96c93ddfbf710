using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// Closes an overlay, specified in the editor.
    /// </summary>
    [AddComponentMenu("Boom UI/Navigation/Close Overlay Page")]
    public class CloseOverlayPage : MonoBehaviour
    {
        /// <summary>
        /// The overlay to close.
        /// </summary>
        [SerializeField] protected OverlayPageIdentifier m_pageToClose = OverlayPageIdentifier.None;

        /// <summary>
        /// Close the specified overlay.
        /// </summary>
        public void ClosePage()
        {
            // Leaving the default None makes the call do nothing.
            if(m_pageToClose != OverlayPageIdentifier.None)
            {
			    OverlaySystem.Instance.HidePage(m_pageToClose);
            }
        }
    }
}
