/*
 * Pins selected world axes of a particle effect while any of its child particle systems is
 * playing, so the effect does not drift with a moving parent. PlayingEffect captures the world
 * position that the locks hold. The OnEnemyAttacked event can instead move the effect onto the
 * attacked enemy and lock there. Before the effect is marked active, Update keeps resetting it to
 * the local position captured in Awake.
 */
using SonicDash.Objects;
using UnityEngine;

namespace SonicDash.Particles
{
	[RequireComponent(typeof(ParticleActivation))]
	public class ParticleMovementLimiter : MonoBehaviour
	{
		private ParticleSystem[] m_particleSystems;

		private bool m_isActive;

		[SerializeField]
		private bool m_lockX;

		[SerializeField]
		private bool m_lockY;

		[SerializeField]
		private bool m_lockZ;

		[SerializeField]
		private bool m_snapToLastAttacked;

		private Vector3 m_cachedWorldPosition = Vector3.zero;

		private Vector3 m_cachedLocalPosition = Vector3.zero;

		private void Awake()
		{
			// Inactive children are included, so an effect under a disabled object still counts
			// once it starts playing.
			m_particleSystems = base.gameObject.GetComponentsInChildren<ParticleSystem>(true);
			m_cachedLocalPosition = base.transform.localPosition;
			HLEventDispatch.RegisterInterest("OnEnemyAttacked", this);
		}

		private void OnDestroy()
		{
			HLEventDispatch.UnregisterAllInterests(this);
		}

		/// <summary>
		/// Each locked axis is copied from m_cachedWorldPosition and each free axis follows the
		/// parent. For example, with only Y locked at 2, a parent moving to (5, 7, 9) places the
		/// effect at (5, 2, 9).
		/// </summary>
		private void Update()
		{
			if (IsParticlePlaying())
			{
				Vector3 position = base.transform.position;
				if (m_lockX)
				{
					position.x = m_cachedWorldPosition.x;
				}
				if (m_lockY)
				{
					position.y = m_cachedWorldPosition.y;
				}
				if (m_lockZ)
				{
					position.z = m_cachedWorldPosition.z;
				}
				base.transform.position = position;
			}
			else if (!m_isActive)
			{
				base.transform.localPosition = m_cachedLocalPosition;
			}
		}

		private bool IsParticlePlaying()
		{
			for (int i = 0; i < m_particleSystems.Length; i++)
			{
				if (m_particleSystems[i].isPlaying)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Without snapping, the effect first returns to its Awake local position and that spot
		/// becomes the lock. With snapping, the spot set by the last enemy-attack event is kept.
		/// </summary>
		private void PlayingEffect()
		{
			if (!m_snapToLastAttacked)
			{
				base.transform.localPosition = m_cachedLocalPosition;
			}
			m_cachedWorldPosition = base.transform.position;
			m_isActive = true;
		}

		private void Event_OnEnemyAttacked(Enemy enemy)
		{
			if (m_snapToLastAttacked)
			{
				base.transform.position = enemy.transform.position;
				m_cachedWorldPosition = enemy.transform.position;
			}
		}

		/// <summary>
		/// Removes only this limiter; the particle systems stay.
		/// </summary>
		private void OnActivatorDestroyed()
		{
			Object.Destroy(this);
		}
	}
}
