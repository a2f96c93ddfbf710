/*
 * Each time it is enabled, deactivates its own game object unless the player meets the manager's
 * age limit.
 */
using UnityEngine;

namespace SonicDash.AgeLimit
{
    public class AgeLimit : MonoBehaviour 
	{
        //
        //  Public methods
        //

        public void OnEnable()
        {
            gameObject.SetActive(AgeLimitManager.Instance.IsOldEnough);
        }
	}
}
