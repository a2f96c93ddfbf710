using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SonicDash.UI
{
    /// <summary>
    /// Raises inspector-assigned events when the dialog system opens or closes.
    /// </summary>
    [AddComponentMenu("Boom UI/Events/Dialog System Listener")]
    public class DialogSystemListener : MonoBehaviour
    {        
        [SerializeField] protected UnityEvent m_onDialogSystemOpened = new UnityEvent();
        [SerializeField] protected UnityEvent m_onDialogSystemClosed = new UnityEvent();

        /// <summary>
        /// Subscribes to the dialog system's events
        /// </summary>
        protected void OnEnable()
        {
            DialogSystem.Instance.OnSystemOpened   += DialogSystemOpenedHandler;
            DialogSystem.Instance.OnSystemClosed   += DialogSystemClosedHandler;
        }

        /// <summary>
        /// Unsubscribes from the dialog system's events
        /// </summary>
        protected void OnDisable()
        {
            DialogSystem.Instance.OnSystemOpened  -= DialogSystemOpenedHandler;
            DialogSystem.Instance.OnSystemClosed  -= DialogSystemClosedHandler;
        }

        /// <summary>
        /// ...Event handling.
        /// </summary>
        private void DialogSystemOpenedHandler()
        {
            m_onDialogSystemOpened.Invoke();
        }

        /// <summary>
        /// ...Event handling.
        /// </summary>
        private void DialogSystemClosedHandler()
        {
            m_onDialogSystemClosed.Invoke();
        }
    }
}
