/*
 * Drives the pause screen's panels. Enable shows the event panel when the player is enrolled in an
 * event and the missions panel otherwise, hides settings, and syncs toggles and buttons from
 * GlobalSettings. SettingsPressed swaps the visible panel for settings and shows a button back to
 * whichever panel m_showingEvent marks; MissionsPressed and EventsPressed return. The toggle
 * handlers write back to GlobalSettings using only full or zero volume.
 */
using UnityEngine;
using SonicDash.FTUE;
using SonicDash.Player;
using SonicDash.Events;
using SonicDash.Missions;
using SonicDash.UI.Content;

namespace SonicDash.UI
{
    public class PauseScreenContent : MonoBehaviour 
    {
        [SerializeField]
        GameObject  m_event = null;
        
        [SerializeField]
        GameObject  m_mission = null;
        
        [SerializeField]
        GameObject  m_settings = null;

        [SerializeField]
        GameObject  m_eventsButton = null;

        [SerializeField]
        GameObject  m_missionsButton = null;

        [SerializeField]
        GameObject  m_settingsButton = null;

        [SerializeField]
        GameObject  m_quitButton = null;       

        /// <summary>
        /// Second set of music and sfx toggles. They read and write the same GlobalSettings volumes
        /// as m_musicToggleOn and m_sfxToggleOn.
        /// </summary>
        [SerializeField]
        UnityEngine.UI.Toggle m_kamcordMusicToggleOn = null;

        [SerializeField]
        UnityEngine.UI.Toggle m_kamcordSfxToggleOn = null;

        [SerializeField]
        UnityEngine.UI.Toggle m_kamcordToggleOn = null;

        [SerializeField]
        UnityEngine.UI.Toggle m_musicToggleOn = null;

        [SerializeField]
        UnityEngine.UI.Toggle m_sfxToggleOn = null;


        [SerializeField]
        UnityEngine.UI.Button m_resetTutorialButton = null;

        /// <summary>
        /// Decided once in Enable. It picks which panel SettingsPressed hides and which return
        /// button it shows.
        /// </summary>
        bool m_showingEvent = false;

        public void Enable()
        {
            m_showingEvent = false;
            
            // An unassigned m_event leaves the flag false, so the missions panel is shown even for
            // an enrolled player.
            if(m_event != null)
            {
               if(EventsController.Instance != null && EventsController.Instance.HasEnrolledEvent())
               {
                   m_showingEvent = true;
               }
               
               m_event.SetActive(m_showingEvent);
            }
            
            if(m_eventsButton != null)
            {
                m_eventsButton.SetActive(false);
            }

            if(m_mission != null)
            {
                // Mission boxes, inactive ones included, are force-refreshed so their bars show
                // real progress at once instead of easing.
                MissionBox[] contents = m_mission.GetComponentsInChildren<MissionBox>(true);

                for(int i =0; i < contents.Length; ++i)
                {
                    contents[i].Refresh(true);
                }

                if(!m_showingEvent)
                {
                    m_mission.SetActive(true);
                }
                else
                {
                    m_mission.SetActive(false);
                }
            }

            if(m_missionsButton != null)
            {
                m_missionsButton.SetActive(false);
            }

            if(m_settings != null)
            {
                m_settings.SetActive(false);
            }

            if(m_settingsButton != null)
            {
                m_settingsButton.SetActive(true);
            }

            if(m_quitButton != null)
            {
                m_quitButton.SetActive(PauseSystem.Instance.ShowQuitButton);
            }

            if(m_kamcordMusicToggleOn != null)
            {
                // A toggle reads as on for any volume above zero. A partial volume therefore shows
                // as on, and switching it off and on again sets full volume.
                m_kamcordMusicToggleOn.isOn = GlobalSettings.Instance.MusicVolume > 0.0f;
            }
            
            if(m_kamcordSfxToggleOn != null)
            {
                m_kamcordSfxToggleOn.isOn = GlobalSettings.Instance.SfxVolume > 0.0f;
            }
            
            if(m_kamcordToggleOn != null)
            {
                m_kamcordToggleOn.isOn = GlobalSettings.Instance.GetKamcordEnabled();
            }

            if(m_musicToggleOn != null)
            {
                m_musicToggleOn.isOn = GlobalSettings.Instance.MusicVolume > 0.0f;
            }
            
            if(m_sfxToggleOn != null)
            {
                m_sfxToggleOn.isOn = GlobalSettings.Instance.SfxVolume > 0.0f;
            }

            if(m_resetTutorialButton != null)
            {
                // Usable only when FTUEManager reports no active FTUE and the track tutorials
                // complete.
                m_resetTutorialButton.interactable = !FTUEManager.Instance.IsFTUEActive() &&
                                                     FTUEManager.Instance.AreTrackTutorialsComplete();
            }

            // Called with a null writer every time the pause screen is enabled, after the mission
            // boxes have been refreshed.
            SonicDash.Missions.MissionManager.Instance.StoreCompletedMissionProgress(null);
        }

        public void SettingsPressed()
        {
            if(m_settingsButton != null)
            {
                m_settingsButton.SetActive(false);
            }

            if(m_settings != null)
            {
                m_settings.SetActive(true);
            }

            // Only the panel that Enable chose is hidden and given a return button; the other
            // stays as it was.
            if(m_showingEvent)
            {
                if(m_eventsButton != null)
                {
                    m_eventsButton.SetActive(true);
                }
                
                if(m_event != null)
                {
                    m_event.SetActive(false);
                }
            }
            else
            {
                if(m_missionsButton != null)
                {
                    m_missionsButton.SetActive(true);
                }
                
                if(m_mission != null)
                {
                    m_mission.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Leaves the event panel and events button as they are, restoring the state
        /// SettingsPressed left in mission mode.
        /// </summary>
        public void MissionsPressed()
        {
            if(m_missionsButton != null)
            {
                m_missionsButton.SetActive(false);
            }

            if(m_mission != null)
            {
                m_mission.SetActive(true);
            }

            if(m_settingsButton != null)
            {
                m_settingsButton.SetActive(true);
            }

            if(m_settings != null)
            {
                m_settings.SetActive(false);
            }
        }

        /// <summary>
        /// Counterpart of MissionsPressed for the event panel.
        /// </summary>
        public void EventsPressed()
        {
            if(m_eventsButton != null)
            {
                m_eventsButton.SetActive(false);
            }

            if(m_event != null)
            {
                m_event.SetActive(true);
            }

            if(m_settingsButton != null)
            {
                m_settingsButton.SetActive(true);
            }

            if(m_settings != null)
            {
                m_settings.SetActive(false);
            }
        }

        /// <summary>
        /// Reads the toggle's new state: on sets music volume to 1, off sets it to 0. It does
        /// nothing when GlobalSettings or the toggle is missing.
        /// </summary>
        public void ToggleMusicVolume()
        {
            if (GlobalSettings.Instance != null && m_musicToggleOn != null)
            {
                if (m_musicToggleOn.isOn)
                {
                    GlobalSettings.Instance.ChangeMusicVolume(1.0f);
                }
                else
                {
                    GlobalSettings.Instance.ChangeMusicVolume(0.0f);
                }
            }
        }

        /// <summary>
        /// SFX counterpart of ToggleMusicVolume with the same 1-or-0 rule.
        /// </summary>
        public void ToggleSfxVolume()
        {
            if (GlobalSettings.Instance != null && m_sfxToggleOn != null)
            {
                if (m_sfxToggleOn.isOn)
                {
                    GlobalSettings.Instance.ChangeSfxVolume(1.0f);
                }
                else
                {
                    GlobalSettings.Instance.ChangeSfxVolume(0.0f);
                }
            }
        }

        /// <summary>
        /// Same as ToggleMusicVolume but driven by the second toggle set, so both sets change the
        /// one music volume.
        /// </summary>
        public void ToggleKamcordMusicVolume()
        {
            if (GlobalSettings.Instance != null && m_kamcordMusicToggleOn != null)
            {
                if (m_kamcordMusicToggleOn.isOn)
                {
                    GlobalSettings.Instance.ChangeMusicVolume(1.0f);
                }
                else
                {
                    GlobalSettings.Instance.ChangeMusicVolume(0.0f);
                }
            }
        }
        
        public void ToggleKamcordSfxVolume()
        {
            if (GlobalSettings.Instance != null && m_kamcordSfxToggleOn != null)
            {
                if (m_kamcordSfxToggleOn.isOn)
                {
                    GlobalSettings.Instance.ChangeSfxVolume(1.0f);
                }
                else
                {
                    GlobalSettings.Instance.ChangeSfxVolume(0.0f);
                }
            }
        }

        /// <summary>
        /// Writes the toggle state as it is to the flag that Enable reads into m_kamcordToggleOn.
        /// </summary>
        public void ToggleKamcord()
        {
            if (GlobalSettings.Instance != null && m_kamcordToggleOn != null)
            {
                GlobalSettings.Instance.SetKamcordEnabled(m_kamcordToggleOn.isOn);
            }
        }

        /// <summary>
        /// Calls FTUEManager with no checks of its own; only the interactable state set in Enable
        /// limits the button.
        /// </summary>
        public void ReplayTutorial()
        {
			FTUEManager.Instance.ReplayTutorial();
        }
    }
}
