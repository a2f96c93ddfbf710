/*
 * Plays or stops its ParticleSystem to follow whether a trigger object is active in the hierarchy;
 * ParticleManager calls Evaluate every frame once the registration coroutine has waited for the
 * manager. A nullable flag holds the last play decision, and until one is made, the particle
 * system's own playing state is used instead.
 */
using UnityEngine;
using System.Collections;

namespace SonicDash.Particles
{
	[RequireComponent(typeof(ParticleSystem))]
	internal class ParticleActivation : MonoBehaviour 
	{
		[SerializeField]
		private GameObject m_triggerObject;
		
		/// <summary>
		/// Negative, the default, leaves the system's particle limit alone; otherwise the value is
		/// truncated to an int and applied on every Evaluate.
		/// </summary>
		[SerializeField] float m_maxParticles = -1;
		
		[SerializeField]
		private bool m_clearOnDisable;
		[SerializeField]
		private bool m_playNonLoopedPFXToEnd; //set this to true when one lap pfx are not visible with the game slowing down
		
		private ParticleSystem m_particleSystem;
		
		private bool? m_particleSystemPlaying;
		private float m_deactivateTimer;
		
		public GameObject TriggerObject
		{
			get { return m_triggerObject; }
		}
		
		private void Awake()
		{
			if (m_triggerObject == null)
			{
				SendMessage("OnActivatorDestroyed", SendMessageOptions.DontRequireReceiver);
				Destroy(this);
			}

			m_particleSystem = GetComponent<ParticleSystem>();
			
			StartCoroutine(RegisterParticleSystem());
		}

		private IEnumerator RegisterParticleSystem()
		{
			yield return StartCoroutine( ParticleManager.WaitOnInstance() );

			ParticleManager.Instance.RegisterParticleSystem(this);
		}
		
		private void OnDestroy()
		{
			ParticleManager.Instance.UnregisterParticleSystem(this);
		}
		
		public void Evaluate()
		{
			if (m_triggerObject)
			{
				if (m_maxParticles >= 0)
				{
				    m_particleSystem.maxParticles = (int)m_maxParticles;
				}

				if (m_triggerObject.activeInHierarchy)
				{
					if ((m_particleSystem.isStopped && !m_particleSystemPlaying.HasValue) || m_particleSystemPlaying == false)
					{
						gameObject.SetActive(true);
						m_particleSystem.Play(true);

						// SendMessage is synchronous, so PlayingEffect on this object clears the
						// flag before the next line sets it to true.
						SendMessage("PlayingEffect");
						m_particleSystemPlaying = true;
					}
				}
				else
				{
					if ((m_particleSystem.isPlaying && !m_particleSystemPlaying.HasValue) || m_particleSystemPlaying == true)
					{
						m_particleSystemPlaying = false;
						m_deactivateTimer = 2.0f;
						
						// Looping effects, or any effect when m_playNonLoopedPFXToEnd is off, stop
						// now; a non-looped effect allowed to finish is left to the timer below.
						if (m_particleSystem.loop || !m_playNonLoopedPFXToEnd)
						{
							m_particleSystem.Stop(true);
							
							if (m_clearOnDisable)
							{
								m_particleSystem.Clear(true);
								
								gameObject.SetActive(false);
							}
						}
					}

					//if pfx are not set to loop, they disable before playing to the end
					//this disables them manually after a small timer
					if (gameObject.activeInHierarchy && m_particleSystem.particleCount == 0)
					{
						// The two-second countdown ticks only on frames with no live particles,
						// after which the object is deactivated.
						m_deactivateTimer -= Time.deltaTime;
						
						if (m_deactivateTimer < 0.0f)
						{
							gameObject.SetActive(false);
						}
					}
				}
			}
		}
		
		
		private void PlayingEffect()
		{
			m_particleSystemPlaying = false;
		}
	}
}
