/*
 * Forwards the MenuSystem singleton's opened and closed events to UnityEvents set in the
 * inspector, and subscribes only while this component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;


namespace SonicDash.UI
{
    /// <summary>
    /// A listener for events on the Menu System.
    /// </summary>
    [AddComponentMenu("Boom UI/Events/Menu System Listener")]
    public class MenuSystemListener : MonoBehaviour
    {
        [SerializeField] protected UnityEvent m_onMenuSystemOpened = new UnityEvent();
        [SerializeField] protected UnityEvent m_onMenuSystemClosed = new UnityEvent();

        protected void OnEnable()
        {
			MenuSystem.Instance.OnSystemOpened += MenuSystemOpenedHandler;
			MenuSystem.Instance.OnSystemClosed += MenuSystemClosedHandler;
        }

        protected void OnDisable()
        {
			// Removing the same handlers on disable keeps repeated enable cycles from stacking
			// subscriptions, and stops a disabled listener from invoking its events.
			MenuSystem.Instance.OnSystemOpened -= MenuSystemOpenedHandler;
			MenuSystem.Instance.OnSystemClosed -= MenuSystemClosedHandler;
        }
		
		private void MenuSystemOpenedHandler()
		{
			m_onMenuSystemOpened.Invoke();
		}
		
		private void MenuSystemClosedHandler()
		{
			m_onMenuSystemClosed.Invoke();
		}
    }
}
