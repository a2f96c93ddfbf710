/*
 * Forwards settings UI actions to the GlobalSettings singleton, skipping each call when no
 * instance exists. It also exposes paired On and Off booleans. These are read from the singleton
 * whenever this component is enabled, and updated when notifications are toggled.
 */
using UnityEngine;

namespace SonicDash
{
    public class GlobalSettingsHelper : MonoBehaviour
    {
		/// <summary>
		/// Each On/Off pair holds complementary values so a UI element can bind to either state.
		/// </summary>
		private bool m_KamcordOn;
		private bool m_KamcordOff;

		private bool m_NotificationsOn;
		private bool m_NotificationsOff;

		public bool KamcordOn
		{ 
			get
			{ 
                return m_KamcordOn; 
			} 
			// Assigning through these setters has no effect. Only the backing fields change the
			// values.
			private set { } 
		}

		public bool KamcordOff
		{ 
			get 
			{ 
                return m_KamcordOff;
			} 
			private set { } 
		}

		public bool NotificationsOn
		{ 
			get 
			{
				return m_NotificationsOn;
			} 
			private set { } 
		}

		public bool NotificationsOff
		{ 
			get 
			{
				return m_NotificationsOff;
			} 
			private set { } 
		}


		/// <summary>
		/// Without a GlobalSettings instance, the previous values are kept, which start as false
		/// for both flags.
		/// </summary>
		void OnEnable()
		{
			if (MonoSingleton<GlobalSettings>.Instance != null)
			{
				m_KamcordOn = MonoSingleton<GlobalSettings>.Instance.GetKamcordEnabled();
				m_KamcordOff = !m_KamcordOn; 

				m_NotificationsOn = MonoSingleton<GlobalSettings>.Instance.GetNotificationsEnabled();
				m_NotificationsOff = !m_NotificationsOn;
			}
		}

		public void ApplySettings()
		{
            if (MonoSingleton<GlobalSettings>.Instance != null)
			{
                MonoSingleton<GlobalSettings>.Instance.ApplySettings();
			}
		}

		public void ChangeMusicVolume(float volume)
		{
			if (MonoSingleton<GlobalSettings>.Instance != null)
			{
				MonoSingleton<GlobalSettings>.Instance.ChangeMusicVolume(volume);
			}
		}

		public void ChangeSfxVolume(float volume)
		{
			if (MonoSingleton<GlobalSettings>.Instance != null)
			{
				MonoSingleton<GlobalSettings>.Instance.ChangeSfxVolume(volume);
                // Plays the ring clip, and Audio.RingCollected reads SfxVolume at play time, so
                // the sound uses the new volume.
                SonicDash.Rings.Audio.RingCollected();
			}
		}

		public void CancelChanges()
		{
			if (MonoSingleton<GlobalSettings>.Instance != null)
			{
				MonoSingleton<GlobalSettings>.Instance.CancelChanges();
			}
		}

		/// <summary>
		/// Inverts the stored setting. If notifications were enabled, Off becomes true, On becomes
		/// false, and false is written back.
		/// </summary>
		public void ToggleNotifications()
		{
			if (MonoSingleton<GlobalSettings>.Instance != null)
			{
				m_NotificationsOff = MonoSingleton<GlobalSettings>.Instance.GetNotificationsEnabled();
				m_NotificationsOn = !m_NotificationsOff; 

				MonoSingleton<GlobalSettings>.Instance.SetNotificationsEnabled(m_NotificationsOn);
			}
		}

	}
}
