// Stand-in for UnityEngine.Animator, RuntimeAnimatorController and AnimatorStateInfo (the engine is
// not available here): keeps the parameters and state the game sets and reads back. There is no state
// machine: the controller is the list of its clips, one state per clip named after it; Play(name)
// makes that state current, the first clip is the default state entered when the Animator is enabled,
// and the current state's time advances each frame (Animator.speed, through ComponentTicker),
// delivering its clip's AnimationEvents; a looping clip wraps, others hold at their end. Triggers stay
// set until ResetTrigger, as no transition consumes them.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] m_AnimationClips = new AnimationClip[0];

        /// <summary>The controller's clips; settable here, since there is no editor to build a controller with.</summary>
        public AnimationClip[] animationClips
        {
            get { return (AnimationClip[])(m_AnimationClips ?? new AnimationClip[0]).Clone(); }
            set { m_AnimationClips = value; }
        }
    }

    public struct AnimatorStateInfo
    {
        internal int m_ShortNameHash, m_FullPathHash;
        internal float m_NormalizedTime, m_Length;
        internal bool m_Loop;

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_ShortNameHash || h == m_FullPathHash;
        }

        public int shortNameHash { get { return m_ShortNameHash; } }
        public int fullPathHash { get { return m_FullPathHash; } }
        public int nameHash { get { return m_FullPathHash; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public bool loop { get { return m_Loop; } }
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

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                m_hasState = false;
                m_playback.playing = false;
                if (isActiveAndEnabled) { EnterDefaultState(); }
            }
        }

        public float speed { get { return m_Speed; } set { m_Speed = value; } }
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

        private T Get<T>(int id)
        {
            object v;
            return m_parameters.TryGetValue(id, out v) && v is T ? (T)v : default(T);
        }

        public void SetBool(string name, bool value) { m_parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_parameters[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }

        public void SetFloat(string name, float value) { m_parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_parameters[id] = value; }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }

        public void SetInteger(string name, int value) { m_parameters[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_parameters[id] = value; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }

        public void SetTrigger(string name) { m_parameters[StringToHash(name)] = true; }
        public void SetTrigger(int id) { m_parameters[id] = true; }
        public void ResetTrigger(string name) { m_parameters[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { m_parameters[id] = false; }

        #endregion

        #region States

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            AnimationClip clip = FindClip(stateName);
            string shortName = stateName ?? string.Empty;
            int dot = shortName.LastIndexOf('.');
            if (clip == null && dot >= 0) { shortName = shortName.Substring(dot + 1); clip = FindClip(shortName); }
            Enter(clip != null ? clip.name : shortName, StringToHash(clip != null ? clip.name : shortName), clip, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            AnimationClip clip = null;
            foreach (AnimationClip c in Clips)
            {
                if (c != null && StringToHash(c.name) == stateNameHash) { clip = c; break; }
            }
            if (clip == null && m_hasState && m_stateHash == stateNameHash) { clip = m_playback.clip; }
            Enter(clip != null ? clip.name : null, stateNameHash, clip, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            if (!m_hasState) { return info; }
            info.m_ShortNameHash = m_stateHash;
            info.m_FullPathHash = m_stateName != null ? StringToHash("Base Layer." + m_stateName) : m_stateHash;
            info.m_Length = m_playback.length;
            info.m_NormalizedTime = m_playback.length > 0f ? m_playback.time / m_playback.length : 0f;
            info.m_Loop = m_playback.clip != null && m_playback.clip.isLooping;
            return info;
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
