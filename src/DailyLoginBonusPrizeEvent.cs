using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using UnityEngine.Events;

using SonicDash.Player;
using SonicDash.Inventory;

/// <summary>
/// Allow different events to be fired for different daily login bonus states
/// </summary>
public class DailyLoginBonusPrizeEvent : MonoBehaviour
{
	public int m_claimDay = 0;
	
	[SerializeField] private Image m_prizeImage;
	[SerializeField] private Text m_prizeDescription; // Just a quick something to show the prizes.
	[SerializeField] private UnityEvent m_OnEnableRings = new UnityEvent (); 
	[SerializeField] private UnityEvent m_OnEnableRedRings = new UnityEvent (); 
	[SerializeField] private UnityEvent m_OnEnableSpritePack = new UnityEvent (); 
	
	public void OnEnable()
	{
		// Every product of the day fires its own type's event, so a day holding two products of
		// one type fires that event twice.
		string[] rewardProductIds = DailyLoginBonusManager.Instance.GetRewardProductIdsForDay (m_claimDay);
	
		for (int productIndex = 0; productIndex < rewardProductIds.Length; ++productIndex) 
		{
			PrizeManager.Type type = PrizeManager.Instance.ProductIdToRewardType (rewardProductIds[productIndex]);
			// Set events depending on the type of the prize.
			if (type == PrizeManager.Type.Ring) 
			{
				m_OnEnableRings.Invoke();
			}
			if (type == PrizeManager.Type.RedRing) 
			{
				m_OnEnableRedRings.Invoke();
			}
			if (type == PrizeManager.Type.Sprite) 
			{
				m_OnEnableSpritePack.Invoke();
			}
		}
		
		// Set the image and description to the appropriate item, just take the first product id
		if (rewardProductIds.Length > 0) 
		{
			string id = rewardProductIds[0];
			m_prizeImage.sprite = PrizeManager.Instance.ProductIdToPrizeImage( id );
			m_prizeDescription.text = PrizeManager.Instance.ProductIdToPrizeText( id );
		}
	}


}
