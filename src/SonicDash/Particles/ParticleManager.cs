/*
 * Singleton that keeps each registered ParticleActivation once, ignoring repeat registrations, and
 * calls Evaluate on every one of them each frame until it unregisters.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SonicDash.Particles
{
	internal class ParticleManager : MonoSingleton< ParticleManager >
	{
		private List<ParticleActivation> m_particleSystem = new List<ParticleActivation>();
	
		public void RegisterParticleSystem(ParticleActivation activation)
		{
			if (!m_particleSystem.Exists(e => e == activation))
			{
				m_particleSystem.Add(activation);
			}
		}
	
		public void UnregisterParticleSystem(ParticleActivation activation)
		{
			m_particleSystem.Remove(activation);
		}
	
		private void Update()
		{
			for (int i = 0; i < m_particleSystem.Count; ++i)
			{
				m_particleSystem[i].Evaluate();
			}
		}
	}
}
