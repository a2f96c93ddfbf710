/*
 * Forwards a StartMoving call on this object to the parent's TrackMovable by setting its
 * HaveConfirmation flag.
 */
using UnityEngine;

namespace SonicDash.Track
{
	public class TrackMovableAnimatorHelper : MonoBehaviour {

		TrackMovable m_tMovable;

		void Start()
		{
			m_tMovable = this.transform.parent.GetComponent<TrackMovable>();
		}

		public void StartMoving()
		{
			if(m_tMovable != null)
			{
				m_tMovable.HaveConfirmation = true;
			}
		}
	}
}
