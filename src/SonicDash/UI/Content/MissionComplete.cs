/*
 * An overlay page exposing ChainA, which changes only when Refresh copies it from the mission
 * manager.
 */
using SonicDash.Missions;
using SonicDash.Utils;
using UnityEngine;

namespace SonicDash.UI.Content
{
	public class MissionComplete : OverlayPage
	{
		public void Refresh()
		{
			ChainA = MonoSingleton<MissionManager>.Instance.LastCompleteChainA();
		}

		public bool ChainA
		{
			get;
			private set;
		}
	}
}
