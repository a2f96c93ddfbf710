using System;
using UnityEngine;

using SonicDash.Player;

namespace SonicDash.Cameras
{
	// Puts the camera in a state: each state has its proxies (the one supporting the current
	// character is used) and the transitions that may bring the camera into it.
	public class CameraStateMachine : MonoSingleton<CameraStateMachine>
	{
		[Serializable]
		public class StateSetup
		{
			public CameraStates m_state;
			public CameraProxy[] m_proxies = new CameraProxy[0];
			public CameraTransition[] m_transitions = new CameraTransition[0];
		}

		[SerializeField]
		private StateSetup[] m_states = new StateSetup[0];

		private CameraStates m_currentState = CameraStates.Following;

		public bool IsInState(CameraStates state)
		{
			return m_currentState == state;
		}

		public void SetState(CameraStates state)
		{
			StateSetup setup = Array.Find(m_states, s => s.m_state == state);
			CameraStates previous = m_currentState;
			m_currentState = state;
			if (setup == null || CameraController.Instance == null)
			{
				return;
			}

			CameraProxy proxy = Array.Find(setup.m_proxies, p => p != null && Team.Instance != null && Team.Instance.CurrentCharacter != null && p.isCharacterSupported(Team.Instance.CurrentCharacter.GetCharacterType()));
			if (proxy == null && setup.m_proxies.Length > 0)
			{
				proxy = setup.m_proxies[0];
			}
			CameraTransition transition = Array.Find(setup.m_transitions, t => t != null && t.IsValidForTransitionFrom(previous));
			if (proxy != null)
			{
				CameraController.Instance.setProxy(proxy, transition);
			}
		}

		// The intro cutscene's camera is one of the cutscene's own proxies.
		public void SetIntroCutsceneState(CameraProxy proxy)
		{
			m_currentState = CameraStates.IntroCutscene;
			if (CameraController.Instance != null)
			{
				CameraController.Instance.setProxy(proxy);
			}
		}
	}
}
