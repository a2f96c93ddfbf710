// Stand-in for UnityEngine.Animator and RuntimeAnimatorController (the engine is not available here):
// keeps the parameters the game sets. There is no state machine: the controller is the list of its
// clips, one state per clip named after it; Play(name) makes that state current, the first clip is the
// default state entered when the Animator is enabled, and the current state's time advances each frame
// (at the serialized speed, through ComponentTicker), delivering its clip's AnimationEvents; a looping
// clip wraps, others hold at their end.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Plays a controller's clips without a state machine: Play or enabling the Animator enters a
    /// clip's state, and ComponentTicker then advances its time at m_Speed, delivering its events.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] m_AnimationClips = new AnimationClip[0];

        /// <summary>The controller's clips; settable here, since there is no editor to build a controller with.</summary>
        public AnimationClip[] animationClips
        {
            get { return (AnimationClip[])(m_AnimationClips ?? new AnimationClip[0]).Clone(); }
            // Unity's animationClips is read-only; this setter lets code give a controller its
            // clips.
            set { m_AnimationClips = value; }
        }
    }

    public class Animator : Behaviour, ITickable
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private float m_Speed = 1f;
        [SerializeField] private bool m_LogWarnings = true;
        [NonSerialized] private readonly Dictionary<int, object> m_parameters = new Dictionary<int, object>();
        [NonSerialized] private readonly ClipPlayback m_playback = new ClipPlayback();
        [NonSerialized] private string m_stateName;
        [NonSerialized] private int m_stateHash;
        [NonSerialized] private bool m_hasState;

        public bool logWarnings { get { return m_LogWarnings; } set { m_LogWarnings = value; } }

        #region Parameters

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; ++k) { crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1; }
            }
            return unchecked((int)~crc);
        }

        /// <summary>
        /// Parameters are only stored here and never change the playing state, unlike Unity, where
        /// they drive the controller's transitions.
        /// </summary>
        public void SetBool(int id, bool value) { m_parameters[id] = value; }

        public void SetFloat(int id, float value) { m_parameters[id] = value; }

        public void SetTrigger(string name) { m_parameters[StringToHash(name)] = true; }
        public void SetTrigger(int id) { m_parameters[id] = true; }

        #endregion

        #region States

        /// <summary>
        /// The layer argument is ignored here, unlike Unity, where it chooses the layer to play the
        /// state on.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            AnimationClip clip = FindClip(stateName);
            string shortName = stateName ?? string.Empty;
            int dot = shortName.LastIndexOf('.');
            if (clip == null && dot >= 0) { shortName = shortName.Substring(dot + 1); clip = FindClip(shortName); }
            Enter(clip != null ? clip.name : shortName, StringToHash(clip != null ? clip.name : shortName), clip, normalizedTime);
        }

        private IEnumerable<AnimationClip> Clips
        {
            get { return m_Controller != null ? m_Controller.animationClips : new AnimationClip[0]; }
        }

        private AnimationClip FindClip(string name)
        {
            foreach (AnimationClip c in Clips)
            {
                if (c != null && c.name == name) { return c; }
            }
            return null;
        }

        private void Enter(string name, int hash, AnimationClip clip, float normalizedTime)
        {
            bool same = m_hasState && m_stateHash == hash;
            if (clip == null && m_Controller != null && m_LogWarnings)
            {
                Debug.LogWarning(string.Format("Animator.GotoState: State could not be found ({0})", name ?? hash.ToString()));
            }
            m_stateName = name;
            m_stateHash = hash;
            m_hasState = true;
            m_playback.clip = clip;
            float len = clip != null ? clip.length : 0f;
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (!same) { m_playback.Start(0f); }
                else if (!m_playback.playing) { m_playback.Start(m_playback.time); }
            }
            else
            {
                bool loop = clip != null && clip.isLooping;
                m_playback.Start((loop ? Mathf.Repeat(normalizedTime, 1f) : Mathf.Clamp01(normalizedTime)) * len);
            }
            ComponentTicker.Register(this);
        }

        private void EnterDefaultState()
        {
            if (m_hasState) { return; }
            foreach (AnimationClip c in Clips)
            {
                if (c != null) { Enter(c.name, StringToHash(c.name), c, 0f); }
                break;
            }
        }

        void ITickable.Tick(float deltaTime)
        {
            if (!m_playback.playing || m_playback.clip == null) { return; }
            WrapMode wrap = m_playback.clip.isLooping ? WrapMode.Loop : WrapMode.ClampForever;
            m_playback.Advance(deltaTime * m_Speed, wrap, gameObject, null);
        }

        private void OnEnable()
        {
            EnterDefaultState();
            if (m_hasState) { ComponentTicker.Register(this); }
        }

        private void OnDisable() { ComponentTicker.Unregister(this); }

        #endregion
    }
}
