using SonicDash;
using UnityEngine;

namespace SonicDash.Audio
{
	// This is our Audio Activation class. It responds to events and plays an audio loop.
	// This was designed to be dependent on the game object being activated/deactivated.
	[RequireComponent (typeof (AudioSource))]
	internal class AudioActivation : MonoBehaviour
	{
		// reference to game object that triggers the sound.
		// Sound will only play while this object is on.
		[SerializeField]
		private GameObject m_triggerObject;
		
		// This is used for sound objects with diesel laser and other objects that are turned off with parachute. 
		[SerializeField]
		private bool m_stopOnDisable;
		[SerializeField]
		private bool m_reactToPause;
		
		// These are used internally and not set.
		private AudioSource m_audioSource;
		/// <summary>
		/// Null until this component first decides, so audio already playing at load is still
		/// caught and stopped; after that it is true once started and false once stopped.
		/// </summary>
		private bool? m_audioPlaying;
		private bool m_audioPaused;

		
		// Sets up the class.
		void Awake () 
		{
			m_audioSource = GetComponent<AudioSource> ();
			HLEventDispatch.RegisterInterest("EndRunning", this);
		}

		void OnDestroy ()
		{
			HLEventDispatch.UnregisterAllInterests(this);
		}

		// Update is called once per frame
		void Update () 
		{
			bool END = true;
			// Only a source that is actually playing gets paused and marked, so resuming never
			// starts a source this component did not pause.
			if(m_reactToPause && MonoSingleton<PauseSystem>.Instance.IsPaused) 
			{
				if(m_audioSource.isPlaying) 
				{
					m_audioSource.Pause();
					m_audioPaused = true;
				}
			}
			else if(m_audioPaused) 
			{
				m_audioSource.Play();
				m_audioPaused = false;
			}
			// If we have an object that is supposed to activate the sound ...
			if (m_triggerObject != null) {
				// ... and that object is activated ...
				if (m_triggerObject.activeInHierarchy) {
					// ... and we haven't yet updated our sound status or we think that we're not playing ...
					if ((!m_audioSource.isPlaying && !m_audioPlaying.HasValue) || m_audioPlaying == false) {
						// ... then start the audio and record that we have started it.
						m_audioSource.volume = MonoSingleton<GlobalSettings>.Instance.SfxVolume;
						m_audioSource.Play ();
						// SendMessage also reaches PlayingAudio on this component, which sets the
						// flag to false, so the assignment below must stay after it.
						SendMessage ("PlayingAudio");
						m_audioPlaying = true;
					}
					// If our object is not activated ...
				} else {
					// ... and we have audio playing that we haven't tracked, or we think it is playing ...
					if ((m_audioSource.isPlaying && !m_audioPlaying.HasValue) || m_audioPlaying == END) {
						// ... then stop that audio and reset our settings.
						m_audioPlaying = false;
						// A one-shot clip without m_stopOnDisable plays to its end after the
						// trigger turns off.
						if (m_audioSource.loop || m_stopOnDisable) {
							m_audioSource.Stop ();
							m_audioPaused = false;
						}
					} 
				}
			}
		}
		
		void PlayingAudio() 
		{
			// Reset play settings.
			m_audioPlaying = false;
		}
		
		void Event_EndRunning(PlayerStateWriter writer, string reason)
		{
			// A source paused when the run ends is stopped and unmarked, so leaving the pause does
			// not resume it afterwards.
			if (m_reactToPause && m_audioPaused) 
			{
				m_audioSource.Stop();
				m_audioPlaying = false;
				m_audioPaused = false;
			}
		}
		
	}
}
