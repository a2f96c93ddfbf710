/*
 * Button handler that asks the Ads wrapper for an interstitial or a rewarded ad depending on
 * m_adType, wiring its own click listener in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class DebugShowAdHandler : MonoBehaviour
	{
		public enum AdType
		{
			Interstitial,
			Rewarded
		}
		
		public AdType m_adType;
		
		public void Click()
		{
			switch (m_adType)
			{
			case AdType.Interstitial:
				Lorsalio.Ads.ShowInterstitial();
				break;
				
			case AdType.Rewarded:
				// The rewarded result is discarded by an empty callback.
				Lorsalio.Ads.ShowRewarded((bool complete, string provider) => {});
				break;
			}
		}

		protected void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Click);
		}
	}
}
