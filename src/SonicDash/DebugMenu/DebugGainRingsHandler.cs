/*
 * Debug button that grants the inspector-set amounts of two ring products through the Vendor
 * singleton, tagged as coming from debug.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class DebugGainRingsHandler : MonoBehaviour
	{
		public int m_ringsToGive = 500;

		public int m_redRingsToGive = 10;

		public void Click()
		{
			// Both rewards share one writer scope, so they land in the same player-state write.
			using (PlayerStateWriter playerStateWriter = new PlayerStateWriter("Debug Add Rings"))
			{
				Vendor.RewardContext rewardContext = new Vendor.RewardContext("GoldRing");
				rewardContext.Quantity = m_ringsToGive;
				MonoSingleton<Vendor>.Instance.RewardContent(rewardContext, playerStateWriter, null, "ViaDebug");
				Vendor.RewardContext rewardContext2 = new Vendor.RewardContext("RedStarRing");
				rewardContext2.Quantity = m_redRingsToGive;
				MonoSingleton<Vendor>.Instance.RewardContent(rewardContext2, playerStateWriter, null, "ViaDebug");
			}
		}

		protected void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Click);
		}
	}
}
