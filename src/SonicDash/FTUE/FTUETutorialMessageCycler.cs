/*
 * Shows one tutorial message at a time and advances to the next each time the component is
 * disabled, wrapping to the first. Each new showing therefore displays the following message. A
 * rewind event can undo the latest advance once.
 */
using UnityEngine;

namespace SonicDash.FTUE
{
    public class FTUETutorialMessageCycler : MonoBehaviour
    {
        public const string rewind_tutorial_message = "RewindTutorialMessage";
        [SerializeField]
        private GameObject[] m_mesageElements;

        private int m_index = 0;
        private bool m_justCycled;
        
        /// <summary>
        /// Registration lasts from Awake until OnDestroy, so the rewind event is still received
        /// while the object is disabled.
        /// </summary>
        protected void Awake()
        {
            HLEventDispatch.RegisterInterest(rewind_tutorial_message, this);
        }

        protected void OnDestroy() {
            HLEventDispatch.UnregisterAllInterests(this);
        }
        
        protected void OnDisable()
        {
            if (m_mesageElements != null && m_mesageElements.Length > 0)
            {
                m_mesageElements[m_index].SetActive(false);
                ++m_index;

                if (m_index >= m_mesageElements.Length)
                {
                    m_index = 0;
                }

                m_mesageElements[m_index].SetActive(true);
                m_justCycled = true;
            }
        }

        /// <summary>
        /// Example with three messages: index 2 advances to 0 on disable, and a rewind returns it
        /// to 2. m_justCycled then blocks a second rewind until the next advance.
        /// </summary>
        void Event_RewindTutorialMessage()
        {
            if (m_justCycled && m_mesageElements != null && m_mesageElements.Length > 0)
            {
                m_mesageElements[m_index].SetActive(false);
                --m_index;

                if (m_index < 0)
                {
                    m_index = m_mesageElements.Length - 1;
                }

                m_mesageElements[m_index].SetActive(true);
                m_justCycled = false;
            }
        }
    }
}
