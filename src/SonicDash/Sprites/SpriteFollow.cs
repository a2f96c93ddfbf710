/*
 * Copies the position and rotation of one of the current character's sprite target objects
 * (center, left or right) onto this object every frame. SetTarget stores the side and resolves the
 * object only when the team and its current character exist. A team swap event re-resolves against
 * the new current character, and the start-running event snaps straight to the target. Until a
 * character with a TrackRunner and a resolved target object exist, Update leaves the transform
 * alone.
 */
using UnityEngine;

using Lorsalio;

using SonicDash;
using SonicDash.UI;
using SonicDash.Player;
using SonicDash.Constants;
using SonicDash.Sprites;
using SonicDash.Utils;

namespace SonicDash.Sprites
{
	public class SpriteFollow : MonoBehaviour
	{
		public enum Target
		{
			Center = 0,
			Left,
			Right,
			Max
		};

		private Target			m_target;
		private Character		m_characterTarget;
		private GameObject		m_spriteTarget;

		void Start()
		{
			HLEventDispatch.RegisterInterest( "StartRunning", this );
			HLEventDispatch.RegisterInterest( "ResetRunning", this );
			HLEventDispatch.RegisterInterest( "TeamSwapCharacterSelected", this );
			ResetTransform();
		}

		void OnDestroy()
		{
			HLEventDispatch.UnregisterAllInterests( this );
		}

		// Update is called once per frame
		void Update()
		{
			if ( Team.Instance == null )
				return;

			if ( m_characterTarget == null || m_characterTarget.TrackRunner == null || m_spriteTarget == null )
			{
				return;
			}

			transform.position = m_spriteTarget.transform.position;
			transform.rotation = m_spriteTarget.transform.rotation;
		}

		void Event_StartRunning()
		{
			ResetTransform();
		}

		void Event_ResetRunning()
		{
		}

		void Event_TeamSwapCharacterSelected()
		{
			OnTargetChanged();
		}

		void ResetTransform()
		{
			if ( m_spriteTarget )
			{
				transform.position = m_spriteTarget.transform.position;
				transform.rotation = m_spriteTarget.transform.rotation;
			}
		}

		public void SetTarget( Target target )
		{
			if ( Team.Instance && Team.Instance.CurrentCharacter )
			{
				m_target = target;
				OnTargetChanged();
			}
		}

		void OnTargetChanged()
		{
			m_characterTarget = Team.Instance.CurrentCharacter;

			// Max, or any value without a case, leaves the previously resolved target object
			// unchanged.
			switch ( m_target )
			{
				case Target.Center: m_spriteTarget = m_characterTarget.SpriteTargetCenter; break;
				case Target.Left: m_spriteTarget = m_characterTarget.SpriteTargetLeft; break;
				case Target.Right: m_spriteTarget = m_characterTarget.SpriteTargetRight; break;

			}
		}
	}
}
