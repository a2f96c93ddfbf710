// Stand-in for UnityEngine.ParticleSystem (the engine is not available here): no particles exist
// (particleCount is 0). It keeps its settings and its play state as Unity runs it: Play/Stop/Clear
// on it and, withChildren, on the systems below it; a system that doesn't loop stops by itself
// once its duration and its particles' lifetime have passed (scaled time); playOnAwake starts it when
// it wakes.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Looping = true;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private int m_MaxParticles = 1000;
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private float m_StartSize = 1f;
        [SerializeField] private float m_StartSpeed = 5f;
        [SerializeField] private float m_StartLifetime = 5f;
        [SerializeField] private float m_EmissionRate = 10f;
        [NonSerialized] private bool m_playing, m_paused;
        [NonSerialized] private float m_elapsed, m_stamp;

        public bool loop { get { return m_Looping; } set { m_Looping = value; } }
        public int maxParticles { get { return m_MaxParticles; } set { m_MaxParticles = Math.Max(0, value); } }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public int particleCount { get { return 0; } }

        public bool isPlaying { get { Advance(); return m_playing && !m_paused; } }
        public bool isStopped { get { Advance(); return !m_playing; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { Each(withChildren, ps => ps.PlayOne()); }
        public void Stop(bool withChildren) { Each(withChildren, ps => ps.StopOne()); }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }   // no particles to remove
        public void Emit(int count) { }             // particles are not simulated

        private void PlayOne()
        {
            Advance();
            if (m_playing && m_paused) { m_paused = false; return; }
            if (m_playing) { return; }
            m_playing = true;
            m_paused = false;
            m_elapsed = 0f;
            m_stamp = Time.time;
        }

        private void StopOne()
        {
            m_playing = m_paused = false;
            m_elapsed = 0f;
        }

        /// <summary>Brings the system's time up to now; one that doesn't loop stops after its duration and lifetime.</summary>
        private void Advance()
        {
            float now = Time.time;
            float dt = Mathf.Max(0f, now - m_stamp);
            m_stamp = now;
            if (!m_playing || m_paused) { return; }
            m_elapsed += dt;
            if (!m_Looping && m_elapsed >= m_Duration + m_StartLifetime) { m_playing = false; m_elapsed = 0f; }
        }

        private void Each(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren || m_gameObject == null) { action(this); return; }
            foreach (ParticleSystem ps in m_gameObject.GetComponentsInChildren<ParticleSystem>(true)) { action(ps); }
        }

        private void Awake()
        {
            if (m_PlayOnAwake) { PlayOne(); }
        }
    }
}
