// Stand-in for UnityEngine.Animation and AnimationState (the engine is not available here): the
// legacy clip player. It keeps one state per clip; Play/Stop/Rewind and each state's time and speed
// work as in Unity, and a playing state's time advances each frame (through ComponentTicker), ending
// after the clip's length unless it loops, and delivering the clip's AnimationEvents on the way.
// Nothing is animated: there are no curves.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationState
    {
        internal readonly ClipPlayback m_playback = new ClipPlayback();
        internal Animation m_owner;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            m_owner = owner;
            m_playback.clip = clip;
            this.name = name;
        }

        public string name { get; set; }
        public AnimationClip clip { get { return m_playback.clip; } }
        public float length { get { return m_playback.length; } }
        public float time { get { return m_playback.time; } set { m_playback.time = value; } }
        public float speed { get { return m_playback.speed; } set { m_playback.speed = value; } }
        public WrapMode wrapMode { get; set; }

        public bool enabled
        {
            get { return m_playback.playing; }
            set
            {
                m_playback.playing = value;
                if (value && m_owner != null) { ComponentTicker.Register(m_owner); }
            }
        }

        internal WrapMode EffectiveWrap
        {
            get
            {
                if (wrapMode != WrapMode.Default) { return wrapMode; }
                if (m_owner != null && m_owner.wrapMode != WrapMode.Default) { return m_owner.wrapMode; }
                return clip != null ? clip.wrapMode : WrapMode.Default;
            }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable, ITickable
    {
        [SerializeField] private AnimationClip m_Animation;
        [SerializeField] private AnimationClip[] m_Animations = new AnimationClip[0];
        [SerializeField] private WrapMode m_WrapMode = WrapMode.Default;
        [SerializeField] private bool m_PlayAutomatically = true;
        [System.NonSerialized] private List<AnimationState> m_states;

        public AnimationClip clip
        {
            get { return m_Animation; }
            set
            {
                m_Animation = value;
                if (value != null && this[value.name] == null) { AddClip(value, value.name); }
            }
        }

        public bool playAutomatically { get { return m_PlayAutomatically; } set { m_PlayAutomatically = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        private List<AnimationState> States
        {
            get
            {
                if (m_states == null)
                {
                    m_states = new List<AnimationState>();
                    foreach (AnimationClip c in m_Animations ?? new AnimationClip[0])
                    {
                        if (c != null && Find(c.name) == null) { m_states.Add(new AnimationState(this, c, c.name)); }
                    }
                    if (m_Animation != null && Find(m_Animation.name) == null) { m_states.Add(new AnimationState(this, m_Animation, m_Animation.name)); }
                }
                return m_states;
            }
        }

        private AnimationState Find(string name) { return m_states.Find(s => s.name == name); }

        public AnimationState this[string name] { get { return States.Find(s => s.name == name); } }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = this[name];
            return s != null ? s.clip : null;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) { return; }
            States.RemoveAll(s => s.name == newName);
            States.Add(new AnimationState(this, clip, newName));
        }

        public bool isPlaying { get { return States.Exists(s => s.enabled); } }

        public bool Play() { return m_Animation != null && Play(m_Animation.name); }

        /// <summary>Plays the named state (continuing it if it is playing) and stops the others.</summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning(string.Format("The animation state {0} could not be played because it couldn't be found!", animation));
                return false;
            }
            if (!isActiveAndEnabled) { return false; }
            foreach (AnimationState s in States)
            {
                if (s != state) { StopState(s); }
            }
            if (!state.enabled) { state.m_playback.Start(state.time); }
            ComponentTicker.Register(this);
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in States) { StopState(s); }
        }

        private static void StopState(AnimationState s)
        {
            s.m_playback.playing = false;
            s.time = 0f;
        }

        public void Rewind()
        {
            foreach (AnimationState s in States) { s.time = 0f; }
        }

        public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }

        void ITickable.Tick(float deltaTime)
        {
            foreach (AnimationState s in States.ToArray())
            {
                if (s.enabled && !s.m_playback.Advance(deltaTime, s.EffectiveWrap, gameObject, s) && s.enabled) { StopState(s); }
            }
        }

        private void OnEnable()
        {
            if (m_PlayAutomatically && m_Animation != null && !isPlaying) { Play(); }
        }

        private void OnDisable()
        {
            Stop();
            ComponentTicker.Unregister(this);
        }
    }
}
