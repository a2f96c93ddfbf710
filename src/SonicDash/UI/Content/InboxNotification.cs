/*
 * Each frame, shows the notification element while the inbox holds items and hides it otherwise.
 */
using SonicDash.Inventory;
using UnityEngine;

namespace SonicDash.UI.Content
{
    public class InboxNotification : MonoBehaviour
    {
        [SerializeField] GameObject m_notificationElement;

        void Update()
        {
            // If the manager or the element is missing, the element's active state is left as it
            // is.
            if ((InboxManager.Instance != null) && (m_notificationElement != null))
            {
                if (InboxManager.Instance.NumItems > 0)
                {
                    m_notificationElement.SetActive(true);
                }
                else
                {
                    m_notificationElement.SetActive(false);
                }
            }
        }

        public int NumInboxItems
        {
            get
            {
                // Returns 0 when there is no manager; the setter discards values.
                if (InboxManager.Instance != null)
                {
                    return InboxManager.Instance.NumItems;
                }
                return 0;
            }

            set { }
        }
    }
}
