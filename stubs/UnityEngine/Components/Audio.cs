// Stand-in for UnityEngine.AudioClip and AudioSource (the engine is not available here): no sound is
// made. A source keeps its settings and its play state: it plays for the clip's length (in unscaled
// time, times pitch) and then stops unless it loops; Play after Pause resumes; playOnAwake starts it
// when it is enabled, and disabling it stops it, as in Unity.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] private float m_Length;

        /// <summary>Length in seconds. Settable here, as there is no sample data to measure.</summary>
        public float length { get { return m_Length; } set { m_Length = Mathf.Max(0f, value); } }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_audioClip;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [NonSerialized] private bool m_playing, m_paused;
        [NonSerialized] private float m_time, m_stamp, m_oneShotEnd;

        public AudioClip clip { get { return m_audioClip; } set { m_audioClip = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }

        public bool isPlaying
        {
            get
            {
                Advance();
                return (m_playing && !m_paused) || Time.unscaledTime < m_oneShotEnd;
            }
        }

        /// <summary>Starts the clip from the beginning; on a paused source, resumes it (as Unity does).</summary>
        public void Play()
        {
            if (m_audioClip == null || !isActiveAndEnabled) { return; }
            Advance();
            if (m_playing && m_paused) { m_paused = false; return; }
            m_playing = true;
            m_paused = false;
            m_time = 0f;
            m_stamp = Time.unscaledTime;
        }

        public void Pause()
        {
            Advance();
            if (m_playing) { m_paused = true; }
        }

        public void Stop()
        {
            m_playing = m_paused = false;
            m_time = 0f;
            m_oneShotEnd = 0f;
        }

        /// <summary>Brings the play time up to now; a non-looping clip that has run its length stops.</summary>
        private void Advance()
        {
            float now = Time.unscaledTime;
            float elapsed = Mathf.Max(0f, now - m_stamp);
            m_stamp = now;
            if (!m_playing || m_paused || elapsed <= 0f) { return; }
            float len = m_audioClip != null ? m_audioClip.length : 0f;
            m_time += elapsed * Mathf.Abs(m_Pitch);
            if (m_time < len) { return; }
            if (m_Loop && len > 0f) { m_time = Mathf.Repeat(m_time, len); }
            else { m_playing = false; m_time = 0f; }
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake) { Play(); }
        }

        private void OnDisable() { Stop(); }
    }
}
