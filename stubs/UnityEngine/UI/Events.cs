// Stand-in for UnityEngine.Events (the engine is not available here): UnityEvent and UnityEvent<T0>
// with runtime listeners (AddListener/RemoveListener, not copied by Instantiate) and serialized
// persistent calls, the handlers that UI defined in data names ({target, method name, argument}),
// which Invoke calls by reflection on the target, before the runtime listeners, as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public enum PersistentListenerMode { EventDefined = 0, Void = 1, Object = 2, Int = 3, Float = 4, String = 5, Bool = 6 }

    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    [Serializable]
    internal sealed class ArgumentCache
    {
        [SerializeField] public Object m_ObjectArgument;
        /// <summary>
        /// Unlike Unity, this stub never reads this type name: for Object mode it picks the method
        /// by the runtime type of the object argument, and a null argument fits any reference-type
        /// parameter, whereas Unity takes the parameter type from this name and falls back to
        /// UnityEngine.Object when the name is empty or cannot be resolved.
        /// </summary>
        [SerializeField] public string m_ObjectArgumentAssemblyTypeName;
        [SerializeField] public int m_IntArgument;
        [SerializeField] public float m_FloatArgument;
        [SerializeField] public string m_StringArgument;
        [SerializeField] public bool m_BoolArgument;
    }

    /// <summary>One handler named in data: a method of the target, called with the event's arguments or a fixed one.</summary>
    [Serializable]
    internal sealed class PersistentCall
    {
        [SerializeField] public Object m_Target;
        [SerializeField] public string m_MethodName;
        [SerializeField] public PersistentListenerMode m_Mode = PersistentListenerMode.EventDefined;
        [SerializeField] public ArgumentCache m_Arguments = new ArgumentCache();
        [SerializeField] public UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;

        internal void Invoke(object[] eventArgs)
        {
            if (m_CallState == UnityEventCallState.Off || m_Target == null || string.IsNullOrEmpty(m_MethodName)) { return; }
            object[] args;
            switch (m_Mode)
            {
                case PersistentListenerMode.Void: args = new object[0]; break;
                case PersistentListenerMode.Object: args = new object[] { m_Arguments.m_ObjectArgument ? m_Arguments.m_ObjectArgument : null }; break;
                case PersistentListenerMode.Int: args = new object[] { m_Arguments.m_IntArgument }; break;
                case PersistentListenerMode.Float: args = new object[] { m_Arguments.m_FloatArgument }; break;
                case PersistentListenerMode.String: args = new object[] { m_Arguments.m_StringArgument ?? string.Empty }; break;
                case PersistentListenerMode.Bool: args = new object[] { m_Arguments.m_BoolArgument }; break;
                default: args = eventArgs; break;
            }
            MethodInfo m = FindMethod(m_Target.GetType(), m_MethodName, args);
            // Retrying with no arguments for an event-defined call is this stub's own rule; Unity
            // looks only for a method that takes the event's argument types.
            if (m == null && m_Mode == PersistentListenerMode.EventDefined && args.Length > 0)
            {
                args = new object[0];
                m = FindMethod(m_Target.GetType(), m_MethodName, args);
            }
            if (m == null)
            {
                Debug.LogError(string.Format("Invalid method {0} on {1} for a persistent UnityEvent call", m_MethodName, m_Target));
                return;
            }
            try { m.Invoke(m.IsStatic ? null : m_Target, args); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
        }

        private static MethodInfo FindMethod(Type type, string name, object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) { continue; }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != args.Length) { continue; }
                    bool ok = true;
                    for (int i = 0; i < ps.Length && ok; ++i)
                    {
                        Type p = ps[i].ParameterType;
                        ok = args[i] == null ? !p.IsValueType : p.IsInstanceOfType(args[i]);
                    }
                    if (ok) { return m; }
                }
            }
            return null;
        }
    }

    [Serializable]
    internal sealed class PersistentCallGroup
    {
        [SerializeField] public List<PersistentCall> m_Calls = new List<PersistentCall>();
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();
        [NonSerialized] private List<Delegate> m_runtimeCalls = new List<Delegate>();

        private List<PersistentCall> Calls
        {
            get
            {
                if (m_PersistentCalls == null) { m_PersistentCalls = new PersistentCallGroup(); }
                if (m_PersistentCalls.m_Calls == null) { m_PersistentCalls.m_Calls = new List<PersistentCall>(); }
                return m_PersistentCalls.m_Calls;
            }
        }

        private List<Delegate> RuntimeCalls
        {
            get { return m_runtimeCalls ?? (m_runtimeCalls = new List<Delegate>()); }
        }

        protected void AddCall(Delegate call)
        {
            if (call != null) { RuntimeCalls.Add(call); }
        }

        protected void RemoveCall(Delegate call)
        {
            if (call == null) { return; }
            RuntimeCalls.RemoveAll(d => d.Target == call.Target && d.Method == call.Method);
        }

        /// <summary>Persistent calls first, then a snapshot of the runtime listeners; a listener's exception propagates.</summary>
        protected void InvokeCalls(object[] args, Action<Delegate> invokeRuntime)
        {
            foreach (PersistentCall call in Calls.ToArray()) { call.Invoke(args); }
            foreach (Delegate d in RuntimeCalls.ToArray()) { invokeRuntime(d); }
        }

        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { InvokeCalls(new object[0], d => ((UnityAction)d)()); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        /// <summary>
        /// Unity's UnityEvent&lt;T0&gt; also has RemoveListener; this stub has none, so a
        /// one-argument listener cannot be removed once it is added.
        /// </summary>
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void Invoke(T0 arg0) { InvokeCalls(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0)); }
    }
}
