using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace SonicDash.Utils
{
    /// <summary>
    /// A state machine over the owner's State enum. The owner's per-state methods are found by name:
    /// Enter_X and Exit_X on a change, Update_X on each Update, and each registered extended method
    /// name as name_X. A state set with SetState is pending until UpdateStateChanges applies it.
    /// </summary>
    public class StateMachine<T> where T : struct
    {
        private object                                      m_owner;
        private T                                           m_state;
        private T                                           m_pendingState;
        private bool                                        m_hasPendingState = false;
        private bool                                        m_started = false;
        private float                                       m_timeInState = 0.0f;
        private Dictionary<string, Dictionary<T, MethodInfo>> m_methods = new Dictionary<string, Dictionary<T, MethodInfo>>();

        public StateMachine(object owner)
        {
            m_owner = owner;
            RegisterExtendedMethod("Enter");
            RegisterExtendedMethod("Exit");
            RegisterExtendedMethod("Update");
        }

        /// <summary>
        /// Finds the owner's name_State method for every state.
        /// </summary>
        public void RegisterExtendedMethod(string name)
        {
            Dictionary<T, MethodInfo> methods = new Dictionary<T, MethodInfo>();
            foreach (T state in Enum.GetValues(typeof(T)))
            {
                MethodInfo method = m_owner.GetType().GetMethod(name + "_" + state, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null)
                {
                    methods[state] = method;
                }
            }
            m_methods[name] = methods;
        }

        /// <summary>
        /// Asks for a change to the state; the last request before UpdateStateChanges wins. Asking
        /// for the current state drops a pending change, unless reenter is true, which exits and
        /// enters it anew.
        /// </summary>
        public void SetState(T state, bool reenter = false)
        {
            if (!reenter && m_started && EqualityComparer<T>.Default.Equals(state, m_state))
            {
                m_hasPendingState = false;
                return;
            }
            m_pendingState = state;
            m_hasPendingState = true;
        }

        public T getState()
        {
            return m_state;
        }

        public T GetPendingState()
        {
            return m_hasPendingState ? m_pendingState : m_state;
        }

        public bool HasPendingState()
        {
            return m_hasPendingState;
        }

        public float getTimeInState()
        {
            return m_timeInState;
        }

        /// <summary>
        /// Applies the pending state: Exit_ of the old state, then Enter_ of the new one. With
        /// applyChained, a state set by an Enter_ method is applied in the same call.
        /// </summary>
        public void UpdateStateChanges(bool applyChained = false)
        {
            int changes = 0;
            while (m_hasPendingState && (changes == 0 || applyChained) && changes < 16)
            {
                T newState = m_pendingState;
                if (m_started)
                {
                    Invoke("Exit", m_state, null);
                }
                m_hasPendingState = false;
                m_state = newState;
                m_started = true;
                m_timeInState = 0.0f;
                Invoke("Enter", newState, null);
                changes++;
            }
        }

        /// <summary>
        /// Runs the current state's Update_ method and counts the time spent in the state.
        /// </summary>
        public void Update()
        {
            if (!m_started)
            {
                return;
            }
            m_timeInState += Time.deltaTime;
            Invoke("Update", m_state, null);
        }

        /// <summary>
        /// Calls the current state's name_State method; false when it has none.
        /// </summary>
        public bool CallExtendedMethod(string name, params object[] args)
        {
            bool found;
            CallExtendedMethod<object>(name, out found, args);
            return found;
        }

        public R CallExtendedMethod<R>(string name, out bool found, params object[] args)
        {
            found = false;
            if (!m_started)
            {
                return default(R);
            }
            object result = Invoke(name, m_state, args);
            found = m_methods.ContainsKey(name) && m_methods[name].ContainsKey(m_state);
            return (found && result is R) ? (R)result : default(R);
        }

        private object Invoke(string name, T state, object[] args)
        {
            Dictionary<T, MethodInfo> methods;
            MethodInfo method;
            if (!m_methods.TryGetValue(name, out methods) || !methods.TryGetValue(state, out method))
            {
                return null;
            }
            try
            {
                return method.Invoke(m_owner, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                return null;
            }
        }
    }
}
