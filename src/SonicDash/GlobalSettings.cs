using UnityEngine;

using SonicDash;
using SonicDash.AgeLimit;

using SonicDash.Audio;
using SonicDash.UI;

namespace SonicDash
{
	// This class controls the global settings for the game, including the music volume, sfx volume,
	// kamcord disable, and notification disable settings.
	// The settings page (or anywhere the player state changes and needs to be started back up) creates
	// its own PlayerStateWriter object.  When the writer is done, it is disposed, writing the PlayerState
	// or portion thereof.  When the PlayerState is loaded, the loaded state is used to activate the settings.
	public class GlobalSettings : MonoSingleton <GlobalSettings> 
	{

		private float m_musicVolume = 1;

		private float m_sfxVolume = 1;
		
		/// <summary>
		/// GetNotificationsEnabled and SetNotificationsEnabled use this field; CancelChanges copies
		/// the private field below into it.
		/// </summary>
		[SerializeField]
		public bool notificationsEnabled = true;
		private bool m_notificationsEnabled = true;

		
		private bool m_kamcordEnabled = true;
		
		public float MusicVolume
		{
			get
			{
				return m_musicVolume;
			}
		}
		
		
		public float SfxVolume
		{
			get
			{
				return m_sfxVolume;
			}
		}
		
		
		public bool KamcordEnabled
		{
			get
			{
				return m_kamcordEnabled;
			}
		}
		
		void Start()
		{
			HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
			HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
			HLEventDispatch.RegisterInterest("PlayersAgeSet", this);
		}
		
		void Event_PlayerStateCreated(PlayerStateWriter writer)
		{
			// A new player state starts with every notification type on, an age of -1 and both
			// volumes at full.
			writer.PlayerState.SetTicketNotificationEnabled(true);
			writer.PlayerState.SetEventNearlyOverNotificationEnabled(true);
			writer.PlayerState.SetEventOverNotificationEnabled(true);
			writer.PlayerState.SetFriendsNotificationEnabled(true);
			writer.PlayerState.SetNewEventNotificationEnabled(true);
			writer.PlayerState.SetPlayReminderNotificationEnabled(true);
			writer.PlayerState.SetSpriteNotificationEnabled(true);
			writer.PlayerState.SetPlayersAge(-1);
			
			// Passing the creation writer stores the volumes in that same write instead of opening
			// another writer.
			ChangeMusicVolume(1.0f, writer);
			ChangeSfxVolume(1.0f, writer);
		}
		
		void Event_PlayerStateLoadComplete(PlayerState state)
		{
			// The fields are set before ApplySettings because both apply steps read them.
			m_sfxVolume = state.SFXVolume;
			m_musicVolume = state.MusicVolume;
			ApplySettings();
		}
		
		void Event_PlayersAgeSet(PlayerStateWriter writer)
		{
			// A player who is not old enough loses friends notifications, notifications and
			// Kamcord; a player who is old enough keeps each current choice, and none is ever
			// switched on here.
			bool isOldEnough = AgeLimitManager.Instance.IsOldEnough;
			writer.PlayerState.SetFriendsNotificationEnabled(isOldEnough && PlayerState.Instance.FriendsNotificationEnabled);
			SetNotificationsEnabled(isOldEnough && GetNotificationsEnabled());
			SetKamcordEnabled(isOldEnough && GetKamcordEnabled());
		}
		
		// Refreshes the settings, starting with sfx and then music.
		public void ApplySettings()
		{
			ApplySettings_sfxVolume();
			ApplySettings_MusicVolume();
		}
		
		// Change all the sfx.
		public void ApplySettings_sfxVolume()
		{
			// Looping sources are skipped and keep the volume they had when started; only
			// one-shots follow this setting here.
			AudioSource[] sources = FindObjectsOfType<AudioSource>();
			for(int i=0; i<sources.Length; i++)
			{
				if(!sources[i].loop) 
				{
					sources[i].volume = m_sfxVolume;
				}
			}
		}
		
		// Change music volume.
		public void ApplySettings_MusicVolume()
		{
			// The last controller used re-applies its own target level scaled by the new setting;
			// with none, music goes to full level times the setting. Both use a zero fade, so the
			// change happens inside StartCoroutine.
			if (MusicVolumeController.LastActivatedMusicVolumeController != null)
			{
				StartCoroutine(MusicVolumeController.LastActivatedMusicVolumeController.ChangeVolumeOfMusicInstantly());
			}
			else
			{
				StartCoroutine(MusicManager.Instance.ChangeVolumeOfCurrentMusic(1, 0, 0, 0));
			}
		}
		
		// Change music volume item.
		public void ChangeMusicVolume(float volume)
		{
			using(PlayerStateWriter writer = new PlayerStateWriter("setting music volume"))
			{
				ChangeMusicVolume (volume, writer);
			}
		}
		
		// Change music volume item with a writer.
		public void ChangeMusicVolume (float volume, PlayerStateWriter writer)
		{
			// The field must change before applying, since the music coroutine reads MusicVolume.
			m_musicVolume = volume;
			writer.PlayerState.SetMusicVolume(volume);
			ApplySettings_MusicVolume();
		}
		
		// Change sfx volume.
		public void ChangeSfxVolume(float volume)
		{
			using(PlayerStateWriter writer = new PlayerStateWriter("setting sfx volume"))
			{
				ChangeSfxVolume(volume, writer);
			}
		}
		
		// Change sfx volume with writer.
		public void ChangeSfxVolume(float volume, PlayerStateWriter writer)
		{
			m_sfxVolume = volume;
			writer.PlayerState.SetSFXVolume(volume);
			ApplySettings_sfxVolume();
		}
		
		// Temporarily mutes all our sound.
		public void TemporarilyMuteAudio()
		{
			// Each field is zeroed only while applying and restored afterwards, so nothing reaches
			// player state and RestoreMutedAudio brings back the stored levels. This relies on the
			// zero-fade music path setting the volume before StartCoroutine returns.
			float tempSFXVolume = m_sfxVolume;
			
			m_sfxVolume = 0;
			ApplySettings_sfxVolume();
			m_sfxVolume = tempSFXVolume;
			
			float tempMusicVolume = m_musicVolume;
			
			m_musicVolume = 0;
			ApplySettings_MusicVolume();
			m_musicVolume = tempMusicVolume;
		}
		
		public void RestoreMutedAudio()
		{
			ApplySettings_sfxVolume();
			ApplySettings_MusicVolume();
		}
		
		public void CancelChanges()
		{
			// Re-saves the current volumes through new writers and applies them again.
			ChangeMusicVolume(m_musicVolume);
			ChangeSfxVolume(m_sfxVolume);
			
			notificationsEnabled = m_notificationsEnabled;
		}
		
		
		// Gets whether notifications are enabled.
		public bool GetNotificationsEnabled()
		{
			return notificationsEnabled;
		}
		
		// Sets notifications enabled on/off.
		public void SetNotificationsEnabled(bool b)
		{
			notificationsEnabled = b;
			m_notificationsEnabled = b;
		}
		
		// Gets whether Kamcord is enabled.
		public bool GetKamcordEnabled()
		{
			return m_kamcordEnabled;
		}
		
		// Sets Kamcord to be on/off.
		public void SetKamcordEnabled(bool b)
		{
			m_kamcordEnabled = b;
		}
	
	}
}
