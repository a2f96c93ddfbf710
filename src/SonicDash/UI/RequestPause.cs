/*
 * Forwards pause, unpause and quit requests to the PauseSystem singleton so UI events can call
 * them; Pause passes true.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI
{
	public class RequestPause : MonoBehaviour
	{
		public void Pause()
		{
			MonoSingleton<PauseSystem>.Instance.RequestPause(true);
		}

		public void Unpause()
		{
			MonoSingleton<PauseSystem>.Instance.RequestUnpause();
		}

        public void Quit()
        {
            MonoSingleton<PauseSystem>.Instance.RequestQuit();
        }
	}
}
