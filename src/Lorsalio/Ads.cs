/*
 * Static wrapper around a Java ad class reached through AndroidJavaClass. Initialise must run
 * first: every other call checks the stored class and does nothing, or returns false, when it is
 * null. Show calls set flags that the callback methods later clear or read. ShowRewarded stores a
 * callback that AdInactive invokes once, passing whether AdIncentivisedVideoComplete ran in
 * between. Two fixed-size ring buffers hold recent status lines, which the status properties turn
 * into multi-line text.
 */
using UnityEngine;

namespace Lorsalio
{
	public class Ads 
	{
		public delegate void OnIncentivisedVideoCallback(bool success, string provider);
		
		//-------------------------------------------------
		// Local Data...
		//-------------------------------------------------
		private const int MaxNumStatus = 4;
		
		/// <summary>
		/// Held for a single rewarded show and cleared after AdInactive invokes it, so a later
		/// AdInactive without a new ShowRewarded reports nothing.
		/// </summary>
		private static OnIncentivisedVideoCallback m_incentivisedVideoCallback = null;
		private static AndroidJavaClass s_adsInterface = null;
		
		private static bool m_interstitialsShowing = false;
		public static bool InterstitialsShowing
		{
			get { return m_interstitialsShowing;}
		}

		private static bool m_rewardedWatched = false;


		//-------------------------------------------------
		// Initialisation.
		//-------------------------------------------------
		public static void Initialise()
		{
			try
			{
				s_adsInterface = new AndroidJavaClass("com.dorbetor.sonicboomandroid.adverts.HLAdvertsInterface");
				s_adsInterface.CallStatic("Initialise");
			}
			catch(AndroidJavaException)
			{
				// A failed lookup or Initialise call leaves the class null, which turns every
				// later ad call into a no-op.
				s_adsInterface = null;
			}
		}

		//-------------------------------------------------
		// Caching.
		//-------------------------------------------------
		public static void Cache()
		{
			if (s_adsInterface != null)
			{
				s_adsInterface.CallStatic("Cache");
			}
		}

		//-------------------------------------------------
		// Show Ads.
		//-------------------------------------------------


		public static void ShowInterstitial()
		{
			if (s_adsInterface != null)
			{
				// Set before the Java call and cleared only in AdInactive.
				m_interstitialsShowing = true;
				s_adsInterface.CallStatic("Display");
			}
		}

		public static bool IsRewardedReady()
		{
			if (s_adsInterface != null)
			{
				return s_adsInterface.CallStatic<bool>("IsIncentivisedReady");
			}
			return false;
		}


		public static void ShowRewarded(OnIncentivisedVideoCallback callback)
		{
			if (s_adsInterface != null)
			{
				// Reset here so the value later passed to the callback reflects only a completion
				// reported after this call.
				m_rewardedWatched = false;
				m_incentivisedVideoCallback = callback;
				s_adsInterface.CallStatic("DisplayIncentivised");
			}
		}

		
		// Banners.
		public static void DisplayBanner(string spaceName, bool top)
		{
			if (s_adsInterface != null)
			{
				s_adsInterface.CallStatic("DisplayBanner", spaceName, top);
			}
		}

		public static void CloseBanner(string spaceName)
		{
			if (s_adsInterface != null)
			{
				s_adsInterface.CallStatic("CloseBanner", spaceName);
			}
		}

		// More Games / More Apps / Backfill / Explore.

		public static bool IsMoreGamesReady()
		{
			if (s_adsInterface != null)
			{
				return s_adsInterface.CallStatic<bool>("IsMoreGamesReady");
			}
			return false;
		}
		
		public static void ShowMoreApps()
		{
			if (s_adsInterface != null)
			{
				s_adsInterface.CallStatic("DisplayMoreGames");
			}
		}


		public static void ShowCrossPromo()
		{
			if (s_adsInterface != null)
			{
				s_adsInterface.CallStatic("DisplayCrossPromo");
			}
		}


		//-------------------------------------------------
		// Status.
		//-------------------------------------------------
		public static bool RewardedFullyWatched()
		{
			return m_rewardedWatched;
		}
		
		//-------------------------------------------------
		// Callbacks.
		//-------------------------------------------------
		public static void AdActive(string adProvider)
		{
		}
		
		public static void AdIncentivisedVideoComplete(string adProvider)
		{
			m_rewardedWatched = true;			
		}

		public static void AdInactive(string adProvider)
		{
			m_interstitialsShowing = false;
			if (m_incentivisedVideoCallback != null)
			{
				// The provider name is not forwarded; the callback always receives an empty
				// string, and success is whatever AdIncentivisedVideoComplete set since the
				// matching ShowRewarded.
				m_incentivisedVideoCallback(m_rewardedWatched, string.Empty);
				m_incentivisedVideoCallback = null;
			}
		}
		
		public static void AdFailedToLoad()
		{
		}
		
		//-------------------------------------------------
		// Lifecycle.
		//-------------------------------------------------
		public static void OnApplicationFocus (bool focusState)
		{
		}
		
		public static void OnApplicationPause (bool pauseState)
		{
		}
		
		public static void OnApplicationQuit()
		{
		}

		private static int RewardedStatusCount = 0;
		/// <summary>
		/// Index of the newest entry, -1 until the first add; the status property treats -1 as an
		/// empty log.
		/// </summary>
		private static int RewardedStatusIndex = -1;
		private static string[] RewardedStatusList = new string[MaxNumStatus];
		private static void AddRewardedStatus(string status)
		{
			RewardedStatusCount++;
			// Wraps around the buffer, overwriting the oldest entry once four are stored, while
			// the running count keeps numbering lines; for example, the fifth add goes to slot 0
			// as "5 - ...".
			RewardedStatusIndex = (RewardedStatusIndex + 1) % MaxNumStatus;
			RewardedStatusList[RewardedStatusIndex] = string.Format("{0} - {1}", RewardedStatusCount, status);
		}
		
		private static int InterstitialStatusCount = 0;
		private static int InterstitialStatusIndex = -1;
		private static string[] InterstitialStatusList = new string[MaxNumStatus];
		
		private static void AddInterstitialStatus(string status)
		{
			InterstitialStatusCount++;
			InterstitialStatusIndex = (InterstitialStatusIndex + 1) % MaxNumStatus;
			InterstitialStatusList[InterstitialStatusIndex] = string.Format("{0} - {1}", InterstitialStatusCount, status);
		}
		
		public static string RewardedStatus
		{
			get 
			{
				if (RewardedStatusIndex >= 0)
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					sb.AppendLine("Rewarded Ads");
					// Walks from the slot after the newest, which is the oldest once the buffer
					// has wrapped, up to but not including the newest, skipping unfilled slots;
					// the newest is appended last. After five adds the index is 0, so slots 1, 2,
					// 3 and then 0 print entries 2, 3, 4 and 5.
					for (int i = (RewardedStatusIndex + 1) % MaxNumStatus ; i != RewardedStatusIndex ; i = (i + 1) % MaxNumStatus)
					{
						if (RewardedStatusList[i] != null)
						{
							sb.AppendLine(RewardedStatusList[i]);
						}
					}
					sb.AppendLine(RewardedStatusList[RewardedStatusIndex]);
					return sb.ToString();
				}
				return string.Empty;
			}			
		}
		
		public static string InterstitialStatus
		{
			get 
			{
				if (InterstitialStatusIndex >= 0)
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					sb.AppendLine("Interstitial Ads");
					// Same oldest-to-newest walk as RewardedStatus, over the interstitial buffer.
					for (int i = (InterstitialStatusIndex + 1) % MaxNumStatus ; i != InterstitialStatusIndex ; i = (i + 1) % MaxNumStatus)
					{
						if (InterstitialStatusList[i] != null)
						{
							sb.AppendLine(InterstitialStatusList[i]);
						}
					}
					sb.AppendLine(InterstitialStatusList[InterstitialStatusIndex]);
					return sb.ToString();
				}
				return string.Empty;
			}			
		}
	}
}
