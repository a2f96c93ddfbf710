/*
 * Hides every active PauseButton object and later shows that same set again. The set is kept in a
 * static array, so all controllers share it and each hide replaces it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI
{
	public class PauseButtonController : MonoBehaviour
	{
        static PauseButton[] hiddenPauseButtons = new PauseButton[0];
        public void HidePauseButtons()
        {
            hiddenPauseButtons = FindObjectsOfType<PauseButton>();
            for (int i = 0; i < hiddenPauseButtons.Length; i++)
            {
                hiddenPauseButtons[i].gameObject.SetActive(false);
            }
        }

        public void ShowPauseButtons()
        {
            for (int i = 0; i < hiddenPauseButtons.Length; i++)
            {
                hiddenPauseButtons[i].gameObject.SetActive(true);
            }
        }
    }
}
