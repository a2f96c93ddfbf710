using UnityEngine;

namespace SonicDash.UI
{
	/// <summary>
	/// Opens the window showing more games from the developer.
	/// </summary>
	public class OpenMoreGames : MonoBehaviour
	{
        /// <summary>
        /// Opens the page, to be wired up in the unity inspector or called via code.
        /// </summary>
        public void OpenPage()
        {
            // Takes no input; every call goes straight to the more-apps view.
            Lorsalio.Ads.ShowMoreApps();
        }
	}
}
