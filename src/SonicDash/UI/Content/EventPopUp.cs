/*
 * Switches a pop-up between its hurry-up and times-up content. A static choice made through
 * ShowNext before Setup decides which property reference is turned on and which off.
 */
using UnityEngine;
using SonicDash.Events;
using SonicDash.Analytics;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// Event pop up, shows either the hurry up or the times up content
    /// depending on which was requested last.
    /// </summary>
    public class EventPopUp : MonoBehaviour
    {
        public enum PopUpType
        { 
            HurryUp, 
            TimesUp
        };

        [SerializeField] private PropertyReference m_hurryUp;
        [SerializeField] private PropertyReference m_timesUp;

        /// <summary>
        /// Static, so the choice is shared by every instance and survives until changed; the
        /// default is hurry-up.
        /// </summary>
        private static PopUpType s_showNext = PopUpType.HurryUp;

        public void Setup()
        {
            PropertyReference show = null;
            switch(s_showNext)
            {
                case PopUpType.HurryUp:
                    show = m_hurryUp;
                    break;
                case PopUpType.TimesUp:
                    show = m_timesUp;
                    break;
            }
            // Each reference is set independently, so a missing one is skipped while the other
            // still turns on or off.
            if (m_hurryUp != null)
            {
                m_hurryUp.Set(show == m_hurryUp);
            }

            if (m_timesUp != null)
            {
                m_timesUp.Set(show == m_timesUp);
            }
        }
        public static void ShowNext(PopUpType showNext)
        {
            s_showNext = showNext;
        }

    }
}
