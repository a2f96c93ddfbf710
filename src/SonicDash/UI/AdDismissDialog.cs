/*
 * Dismiss tells the controller singleton the incentivised video is complete and third-party ads
 * are inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.AgeLimit;

namespace SonicDash.UI
{
	public class AdDismissDialog : DialogPage
	{
		public void Dismiss()
		{
			AlleLorController.Instance.AdsIncentivisedVideoComplete("Unknown");
			AlleLorController.Instance.Ads3rdPartyInactive("Unknown");
		}
	}
}
