/*
 * Invokes an inspector-assigned event m_delayTime seconds after each Trigger call. Every call runs
 * its own coroutine, so overlapping triggers each fire.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
namespace SonicDash.UI
{
    [AddComponentMenu("Boom UI/Events/Delayed Event")]
    public class DelayedUnityEvent : MonoBehaviour
    {
        [SerializeField] private float m_delayTime = 0.0f;
        [SerializeField] private UnityEvent m_event = new UnityEvent();

        /// <summary>
        /// ...Event handling.
        /// </summary>
        public void Trigger()
        {
            StartCoroutine(DoTrigger());
        }

        IEnumerator DoTrigger()
        {
            // A delay of zero or less invokes the event in the same frame, without waiting.
            if(m_delayTime > 0)
            {
                yield return StartCoroutine(Utilities.WaitForRealSeconds(m_delayTime));
            }
            m_event.Invoke();
        }
    }
}
