/*
 * Sets the application's target frame rate to 60 when the Target60FPS feature is supported and to
 * 30 otherwise, forces 30 while a menu system is open, and recomputes the rate when the menu
 * closes.
 */
using UnityEngine;

using Lorsalio;
using SonicDash.Utils;

namespace SonicDash
{
	public class FrameTime : MonoBehaviour
	{
		private void Awake()
		{
			SetTargetFramerate();
			HLEventDispatch.RegisterInterest( "MenuSystemOpened", this );
			HLEventDispatch.RegisterInterest( "MenuSystemClosed", this );
		}

		private void SetTargetFramerate()
		{
			Application.targetFrameRate = SupportedFeatures.IsFeatureSupported( SupportedFeatures.FeatureType.Target60FPS ) ? 60 : 30;
		}

		private void Event_MenuSystemOpened()
		{
			Application.targetFrameRate = 30;
		}

		private void Event_MenuSystemClosed()
		{
			SetTargetFramerate();
		}
	}
}
