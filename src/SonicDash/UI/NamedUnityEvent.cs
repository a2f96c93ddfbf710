using System;
using UnityEngine;
using UnityEngine.Events;

namespace SonicDash.UI
{
    /// <summary>
    /// A UnityEvent with a name specified in the inspector.
    /// </summary>
    [Serializable]
    public class NamedUnityEvent
    {
        /// <summary>
        /// Inspector specified name of this event.
        /// </summary>
        public string m_eventName = null;

        /// <summary>
        /// The Unity events triggered by this NamedUnityEvent
        /// </summary>
        public UnityEvent m_event = null;
    }
}
