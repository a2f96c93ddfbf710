// Stand-in for UnityEngine.Motion, AnimationClip, AnimationEvent and WrapMode (the engine is not
// available here): a clip is its length, wrap mode and list of events, no curves. Playing a clip
// (Animation or Animator) delivers its events to the GameObject as its time passes them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public class Motion : Object { }

    public sealed class AnimationClip : Motion
    {
        [SerializeField] private float m_Length;
        [SerializeField] private WrapMode m_WrapMode = WrapMode.Default;
        [SerializeField] private List<AnimationEvent> m_Events = new List<AnimationEvent>();

        /// <summary>Length in seconds. Settable here, as there are no curves to measure it from.</summary>
        public float length { get { return m_Length; } set { m_Length = Mathf.Max(0f, value); } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
        public bool isLooping { get { return m_WrapMode == WrapMode.Loop || m_WrapMode == WrapMode.PingPong; } }

        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null) { throw new ArgumentNullException("evt"); }
            m_Events.Add(evt);
            SortEvents();
        }

        private void SortEvents()
        {
            for (int i = 1; i < m_Events.Count; ++i)   // stable insertion sort by time
            {
                AnimationEvent e = m_Events[i];
                int j = i - 1;
                for (; j >= 0 && m_Events[j].time > e.time; --j) { m_Events[j + 1] = m_Events[j]; }
                m_Events[j + 1] = e;
            }
        }

        internal List<AnimationEvent> EventList { get { return m_Events; } }
    }

    [Serializable]
    public sealed class AnimationEvent
    {
        [SerializeField] private float m_Time;
        [SerializeField] private string m_FunctionName = "";
        [SerializeField] private string m_StringParameter = "";
        [SerializeField] private float m_FloatParameter;
        [SerializeField] private int m_IntParameter;
        [SerializeField] private Object m_ObjectReferenceParameter;
        [SerializeField] private SendMessageOptions m_MessageOptions = SendMessageOptions.RequireReceiver;

        public float time { get { return m_Time; } set { m_Time = value; } }
        public string functionName { get { return m_FunctionName; } set { m_FunctionName = value; } }
        public string stringParameter { get { return m_StringParameter; } set { m_StringParameter = value; } }
        public float floatParameter { get { return m_FloatParameter; } set { m_FloatParameter = value; } }
        public int intParameter { get { return m_IntParameter; } set { m_IntParameter = value; } }
        public Object objectReferenceParameter { get { return m_ObjectReferenceParameter; } set { m_ObjectReferenceParameter = value; } }
        public SendMessageOptions messageOptions { get { return m_MessageOptions; } set { m_MessageOptions = value; } }

        /// <summary>The Animation state that fired the event (null for an Animator's).</summary>
        public AnimationState animationState { get; internal set; }
    }

    /// <summary>The time of one playing clip and the delivery of its events; shared by Animation and Animator.</summary>
    internal sealed class ClipPlayback
    {
        public AnimationClip clip;
        public float time;
        public float speed = 1f;
        public bool playing;
        private bool m_fresh;   // just started: events at the start time are still due

        public float length { get { return clip != null ? clip.length : 0f; } }

        public void Start(float startTime)
        {
            time = startTime;
            playing = true;
            m_fresh = true;
        }

        /// <summary>Advances the time, delivering the events it passes (from the old time, inclusive, to the new,
        /// exclusive; the end of the clip inclusive); returns false once a non-looping clip has ended.</summary>
        public bool Advance(float delta, WrapMode wrap, GameObject target, AnimationState state)
        {
            if (!playing) { return false; }
            float len = length;
            float from = time, to = time + delta * speed;
            bool fresh = m_fresh;
            m_fresh = false;
            bool loop = wrap == WrapMode.Loop || wrap == WrapMode.PingPong;
            if (len <= 0f)
            {
                if (fresh) { Fire(0f, 0f, true, target, state); }
                time = 0f;
                return loop || wrap == WrapMode.ClampForever;
            }
            if (to >= from)
            {
                if (to < len) { Fire(from, to, false, target, state); time = to; return true; }
                if (from < len || fresh) { Fire(from, len, true, target, state); }
                if (loop)
                {
                    float rest = to - len;
                    for (int laps = 0; rest >= len && laps < 100; ++laps) { Fire(0f, len, true, target, state); rest -= len; }
                    Fire(0f, rest, false, target, state);
                    time = rest;
                    return true;
                }
                time = len;
                return wrap == WrapMode.ClampForever;
            }
            // Playing backwards (negative speed): events between the new time and the old, latest first.
            if (to > 0f) { FireBackwards(to, from, target, state); time = to; return true; }
            FireBackwards(0f, from, target, state);
            if (loop) { time = Mathf.Repeat(to, len); return true; }
            time = 0f;
            return wrap == WrapMode.ClampForever;
        }

        private void Fire(float from, float to, bool inclusiveTo, GameObject target, AnimationState state)
        {
            if (clip == null) { return; }
            foreach (AnimationEvent e in clip.EventList.ToArray())
            {
                if (e.time >= from && (inclusiveTo ? e.time <= to : e.time < to)) { Deliver(e, target, state); }
            }
        }

        private void FireBackwards(float from, float to, GameObject target, AnimationState state)
        {
            if (clip == null) { return; }
            AnimationEvent[] list = clip.EventList.ToArray();
            for (int i = list.Length - 1; i >= 0; --i)
            {
                if (list[i].time >= from && list[i].time < to) { Deliver(list[i], target, state); }
            }
        }

        /// <summary>As Unity: the receiver's method is found by name on the object's MonoBehaviours and given the
        /// parameter its signature asks for (none, the AnimationEvent, float, int, string or Object).</summary>
        internal static void Deliver(AnimationEvent e, GameObject target, AnimationState state)
        {
            if (target == null || !target.activeInHierarchy) { return; }
            if (string.IsNullOrEmpty(e.functionName))
            {
                Debug.LogError("'" + target.name + "' AnimationEvent has no function name specified!");
                return;
            }
            e.animationState = state;
            bool any = false;
            foreach (Component c in target.m_components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_destroyed) { continue; }
                MethodInfo m = Engine.FindMethod(c.GetType(), e.functionName, 1) ?? Engine.FindMethod(c.GetType(), e.functionName, 0);
                if (m == null) { continue; }
                any = true;
                object[] args = null;
                if (m.GetParameters().Length == 1)
                {
                    Type p = m.GetParameters()[0].ParameterType;
                    if (p == typeof(AnimationEvent)) { args = new object[] { e }; }
                    else if (p == typeof(float)) { args = new object[] { e.floatParameter }; }
                    else if (p == typeof(int)) { args = new object[] { e.intParameter }; }
                    else if (p == typeof(string)) { args = new object[] { e.stringParameter }; }
                    else if (typeof(Object).IsAssignableFrom(p))
                    {
                        args = new object[] { p.IsInstanceOfType(e.objectReferenceParameter) ? e.objectReferenceParameter : null };
                    }
                    else if (p.IsEnum) { args = new object[] { Enum.ToObject(p, e.intParameter) }; }
                    else { continue; }
                }
                try { m.Invoke(c, args); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, c); }
            }
            if (!any && e.messageOptions == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("'" + target.name + "' AnimationEvent '" + e.functionName + "' has no receiver! Are you missing a component?");
            }
        }
    }
}
