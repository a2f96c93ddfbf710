/*
 * Invokes one inspector-wired UnityEvent each time the object is enabled, chosen by the claim
 * status DailyLoginBonusManager reports for day m_claimDay on this object: claimed, unlocked_claim
 * or locked_claim. Any other status fires nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using UnityEngine.Events;

using SonicDash.Player;

/// <summary>
/// Allow different events to be fired for different daily login bonus states
/// </summary>
public class DailyLoginBonusEvents : MonoBehaviour
{
	public int m_claimDay = 0;
	[SerializeField] private UnityEvent m_OnEnableClaimed = new UnityEvent (); 
	[SerializeField] private UnityEvent m_OnEnableUnlockedClaim = new UnityEvent (); 
	[SerializeField] private UnityEvent m_OnEnableLockedClaim = new UnityEvent (); 

	public void OnEnable()
	{
		// The status is read again on every enable, so turning the object off and on again fires
		// the event for the current status.
		DailyLoginBonusManager.ClaimStatus claimStatus = DailyLoginBonusManager.Instance.GetClaimStatus (gameObject,m_claimDay);
		if (claimStatus == DailyLoginBonusManager.ClaimStatus.claimed) {
			m_OnEnableClaimed.Invoke();
		}
		if (claimStatus == DailyLoginBonusManager.ClaimStatus.unlocked_claim) {
			m_OnEnableUnlockedClaim.Invoke();
		}
		if (claimStatus == DailyLoginBonusManager.ClaimStatus.locked_claim) {
			m_OnEnableLockedClaim.Invoke();
		}
	}
}
