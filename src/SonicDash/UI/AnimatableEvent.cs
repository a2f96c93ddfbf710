using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// A component that allows us to raise and listen for somedisplay events on an animator
    /// </summary>
    [AddComponentMenu("Boom UI/Events/Animatable Event")]
    public class AnimatableEvent : MonoBehaviour
    {
        /// <summary>
        /// Any named events we have to listen on, to do something with.
        /// </summary>
        [SerializeField] protected NamedUnityEvent[] m_namedEvents = null;

        /// <summary>
        /// Triggers one or more events by name.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        public void TriggerEvent(string eventName)
        {
            if(string.IsNullOrEmpty(eventName))
            {
                return;
            }

            // Every entry with a matching name fires, so duplicate names all run.
            for(int i=0; i<m_namedEvents.Length; ++i)
            {
                if(m_namedEvents[i].m_eventName == eventName)
                {
                    m_namedEvents[i].m_event.Invoke();
                }
            }
        }
    }
}
