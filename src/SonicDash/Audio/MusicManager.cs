/*
 * Plays background music through one AudioSource, fading between menu, junction and zone clips
 * with target volumes scaled by the global music setting. Each zone has a slow and a normal clip:
 * StartRunning turns looping off so the slow clip plays once, then Update swaps in the looping
 * normal clip. EnterTunnel marks the slow clip as done, which blocks that swap and makes
 * SetZoneClips pick the normal clip. Instance is set in Start, so it is null before then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SonicDash;

using SonicDash.UI;

namespace SonicDash.Audio
{
    public class MusicManager : MonoBehaviour
    {
        [SerializeField]
        private AudioSource m_audioPlayer;
        
        [SerializeField]
        private AudioClip m_menuClip;
        
        [SerializeField]
        private AudioClip m_junctionClip;
        
        private AudioClip m_currentZoneClip;
        private AudioClip m_slowZoneClip;
        private AudioClip m_normalZoneClip;
        
        private bool m_slowClipPlayed;
        
        private bool m_startedPlaying;

        private bool m_paused;
        
        public static MusicManager Instance
        {
            get;
            private set;
        }

        public void SetZoneClips(AudioClip slowZoneClip, AudioClip normalZoneClip)
        {
            m_slowZoneClip = slowZoneClip;
            m_normalZoneClip = normalZoneClip;
            // A run already past its slow clip goes straight to the normal clip; otherwise the
            // slow clip is queued for the next zone transition.
            if (m_slowClipPlayed)
            {
                m_currentZoneClip = m_normalZoneClip;
            }
            else
            {
                m_currentZoneClip = m_slowZoneClip;
            }
        }

        private void UnSetZoneClips()
        {
            m_currentZoneClip = null;
            m_slowZoneClip = null;
            m_normalZoneClip = null;
        }
        
        public void TransitionCurrentMusicToMenuMusic(float targetVolume, float outTime, float inTime)
        {
            StartCoroutine(FadeOutInTo(m_menuClip, targetVolume, outTime, inTime));
            // Looping is set on the source right away, even though the clip change waits for the
            // fade-out to finish.
            m_audioPlayer.loop = true;
        }
        
        public void TransitionCurrentMusicToZoneMusic(float targetVolume, float outTime, float inTime)
        {
            // Unlike the menu and junction transitions, this leaves the loop flag as it is, so
            // after StartRunning the zone clip plays once.
            StartCoroutine(FadeOutInTo(m_currentZoneClip, targetVolume, outTime, inTime));
        }
        
        public void TransitionCurrentMusicToJunctionMusic(float targetVolume, float outTime, float inTime)
        {
            StartCoroutine(FadeOutInTo(m_junctionClip, targetVolume, outTime, inTime));
            m_audioPlayer.loop = true;
        }
        
        public bool IsMusic(AudioSource source)
        {
            if (m_audioPlayer == source)
            {
                return true;
            }
            
            return false;
        }
        
        public IEnumerator ChangeVolumeOfCurrentMusic(float targetVolume, float fadeTime, float changeDuration, float fadeTimeAfterDuration)
        {
            float originalVolume = m_audioPlayer.volume;
            
            // targetVolume is relative: it is multiplied by the music setting, so 1 means the
            // player's chosen level.
            targetVolume *= GlobalSettings.Instance.MusicVolume;
            
            // A zero or negative fade sets the volume at once and ends, which also skips the hold
            // and restore steps.
            if (fadeTime <= 0)
            {
                m_audioPlayer.volume = targetVolume;
                yield break;
            }
            
            float volumeDif = targetVolume - m_audioPlayer.volume;
            float direction = 1f;
            
            if (volumeDif < 0)
            {
                direction = -1f;
            }
            
            volumeDif = Mathf.Abs(volumeDif);
            
            while (volumeDif > 0)
            {
                // Each frame moves the volume by deltaTime / fadeTime, so 0.2 to 0.8 with fadeTime
                // 2 takes about 1.2 seconds; Time.deltaTime follows Unity's time scale.
                float volChange = (Time.deltaTime / fadeTime);
                m_audioPlayer.volume += (volChange * direction);
                volumeDif -= volChange;
                yield return null;
            }
            
            m_audioPlayer.volume = Mathf.Clamp01(m_audioPlayer.volume);
            
            if (changeDuration <= 0)
            {
                yield break;
            }
            
            float duration = 0f;
            
            while (duration < changeDuration)
            {
                duration += Time.deltaTime;
                yield return null;
            }
            
            float musicSetting = GlobalSettings.Instance.MusicVolume;
            // Restores the starting volume by dividing out the music setting that the recursive
            // call multiplies back in: an original of 0.5 with a setting of 0.5 passes 1.0, which
            // gives 0.5 again. With the setting at 0 it targets 0.
            yield return StartCoroutine(ChangeVolumeOfCurrentMusic(musicSetting > 0f ? originalVolume / musicSetting : 0f, fadeTimeAfterDuration, 0f, 0f));
        }
        
        void Start()
        {
            Instance = this;
            HLEventDispatch.RegisterInterest("InitialGameLoadComplete", this);
            HLEventDispatch.RegisterInterest("StartRunning", this);
            HLEventDispatch.RegisterInterest("EndRunning", this);
            HLEventDispatch.RegisterInterest("EnterTunnel", this);

            m_audioPlayer.loop = true;
        }
        
        void Update()
        {
            if (!m_startedPlaying && m_audioPlayer.isPlaying)
            {
                m_startedPlaying = true;
            }
            
            // Fires when the non-looping slow clip has run out, but not while the application is
            // paused or after a tunnel; it then loops the normal clip and marks the slow one as
            // played.
            if (m_startedPlaying && m_audioPlayer.clip == m_slowZoneClip && !m_paused && !m_slowClipPlayed && !m_audioPlayer.isPlaying)
            {
                m_currentZoneClip = m_normalZoneClip;
                m_audioPlayer.loop = true;
                m_slowClipPlayed = true;
                m_audioPlayer.clip = m_currentZoneClip;
                m_audioPlayer.Play();
            }
        }

        void OnApplicationPause(bool paused)
        {
            m_paused = paused;
        }

        void Event_InitialGameLoadComplete()
        {
            TransitionCurrentMusicToMenuMusic(1, 0, 0);
        }
        
        void Event_StartRunning()
        {
            // Turning looping off lets the slow zone clip end, so Update can replace it.
            m_audioPlayer.loop = false;
            m_slowClipPlayed = false;
        }
        
        void Event_EndRunning(PlayerStateWriter writer, string reason)
        {
            m_currentZoneClip = m_slowZoneClip;
        }
        
        void Event_EnterTunnel()
        {
            m_slowClipPlayed = true;
        }
        
        IEnumerator FadeOutInTo(AudioClip clip, float targetVolume, float outTime, float inTime)
        {
            // Fades out fully, restarts the source on the new clip from its beginning, then fades
            // in to the requested level.
            yield return StartCoroutine(ChangeVolumeOfCurrentMusic(0f, outTime, 0f, 0f));
            
            m_audioPlayer.Stop();
            m_audioPlayer.clip = clip;
            m_audioPlayer.Play();
            
            yield return StartCoroutine(ChangeVolumeOfCurrentMusic(targetVolume, inTime, 0f, 0f));
        }
    }
}
