/*
 * Dialog that shows an event's top prize, provided a caller passed the event to SetEvent before
 * Show. Setup asks the event for the awarded prize type and amount. It shows only the icon
 * matching that type and writes the amount and event title into Text components.
 */
using UnityEngine;
using Lorsalio.Localisation;
using SonicDash.Inventory;
using SonicDash.Events;
using UnityEngine.UI;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// This script chooses which stuff to diaplay as the event rewards
    /// </summary>
    public class EventComplete : DialogPage
    {
        [SerializeField]
        GameObject m_title;
        [SerializeField]
        GameObject m_ring;
        [SerializeField]
        GameObject m_redring;
        [SerializeField]
        GameObject m_ringLabel;
        [SerializeField]
        GameObject m_redringLabel;
        [SerializeField]
        GameObject m_spriteLabel;

        SonicDash.Events.Event m_myEvent;

        /// <summary>
        /// Shows the window using the menusystem
        /// </summary>
        public override void Show()
        {
            base.Show();

            Setup();
        }


        /// <summary>
        /// Stores the event read by the next Show; nothing is refreshed until then.
        /// </summary>
        public void SetEvent(SonicDash.Events.Event myEvent)
        {
            m_myEvent = myEvent;
        }

        void Setup()
        {
            // With no event, or when TopPrizeAwarded returns false, every widget keeps whatever
            // state it had before.
            if (m_myEvent != null)
            {
                int amount = 0;
                PrizeManager.Type type = PrizeManager.Type.RedRing;
                if (m_myEvent.TopPrizeAwarded(out type, out amount))
                {
                    if (m_redring != null)
                    {
                        m_redring.SetActive(type == PrizeManager.Type.RedRing);
                    }
                    // Both amount labels get the amount whatever the prize type; only the icons
                    // and the sprite label follow the type.
                    if (m_redringLabel != null)
                    {
                        SetText(m_redringLabel, amount.ToString());
                    }
                    if (m_ring != null)
                    {
                        m_ring.gameObject.SetActive(type == PrizeManager.Type.Ring);
                    }
                    if (m_ringLabel != null)
                    {
                        SetText(m_ringLabel, amount.ToString());
                    }
                    if (m_spriteLabel != null)
                    {
                        m_spriteLabel.gameObject.SetActive(type == PrizeManager.Type.Sprite);
                    }
                    if (m_title != null)
                    {
                        SetText(m_title, m_myEvent.Title);
                    }
                    
                }
            }

        }

        void SetText(GameObject obj, string theString)
        {
            // Objects without a Text component are left unchanged.
            Text component = obj.GetComponent<Text>();
            if (component != null)
            {
                component.text = theString;
            }
        }
    } // class
} // namespace
