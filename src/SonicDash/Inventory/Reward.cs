/*
 * A prize configured in the inspector: a product id and an integer amount handed to PrizeManager
 * when awarded, with the reward type looked up from the id.
 */
using System;
using UnityEngine;

namespace SonicDash.Inventory
{
	public class Reward : MonoBehaviour 
	{	
		
		[SerializeField]
		private string m_productId;
		[SerializeField]
		private int m_integer = 0;
		
		public string ProductID { get { return this.m_productId; } set { this.m_productId = value; } }
		public int RewardInteger { get { return this.m_integer; } set { this.m_integer = value; } }
		public PrizeManager.Type RewardType { get { return MonoSingleton<PrizeManager>.Instance.ProductIdToRewardType( this.m_productId ); } }

		/// <summary>
		/// Opens its own PlayerStateWriter for this single award and disposes of it at the end of
		/// the using block; callers that already hold a writer use the other overload.
		/// </summary>
		public void Award( bool popup )
		{
			using (PlayerStateWriter writer = new PlayerStateWriter("Reward Award"))
			{
				Award(popup, writer);
			}
		}

		public void Award( bool popup, PlayerStateWriter writer )
		{
			MonoSingleton<PrizeManager>.Instance.AwardPrize( this.ProductID, this.m_integer, popup, writer );
		}
	}
}
