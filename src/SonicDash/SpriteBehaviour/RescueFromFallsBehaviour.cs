/*
 * Keeps a serialized count of rescues. CanRescue is true only while that count is above zero and
 * the current character's cause of death is DeathFall. UseRescue takes one off the count.
 */
using UnityEngine;
using SonicDash.Constants;
using SonicDash.Player;
using SonicDash.Player.Components;

namespace SonicDash.SpriteBehaviour
{
	public class RescueFromFallsBehaviour : SpriteBehaviour
	{
		[SerializeField]
		private int m_numRescues;

		public void UseRescue()
		{
			m_numRescues--;
		}

		public bool CanRescue()
		{
			bool fellToDeath = MonoSingleton<Team>.Instance.CurrentCharacter.MainTrackMovementController.CauseOfDeathValue == MainTrackMovementController.CauseOfDeath.DeathFall;

			return m_numRescues > 0 && fellToDeath;
		}
	}
}
