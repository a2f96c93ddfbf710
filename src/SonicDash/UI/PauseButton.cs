/*
 * Registers with HLEventDispatch for the two events named in Start; the private Event_ methods
 * matching them make the attached Button non-interactable on pause and interactable on unpause.
 * Press toggles pause through PauseSystem.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI
{
	public class PauseButton : MonoBehaviour
	{
        // Use this for initialization
        void Start()
        {
            HLEventDispatch.RegisterInterest("OnGamePause", this);
            HLEventDispatch.RegisterInterest("OnGameUnpause", this);
        }

        private void Event_OnGamePause()
        {
            Button button = gameObject.GetComponent<Button>();
            if (button != null)
                button.interactable = false;
        }

        private void Event_OnGameUnpause()
        {
            Button button = gameObject.GetComponent<Button>();
            if (button != null)
                button.interactable = true;
        }

        public void Press()
        {
			// A press is ignored while the revive dialog is open.
			if(!DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.revive))
			{
            	MonoSingleton<PauseSystem>.Instance.RequestTogglePause();
			}
        }
	}
}
