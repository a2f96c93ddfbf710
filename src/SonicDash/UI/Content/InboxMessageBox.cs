using UnityEngine;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// The inbox message dialog's content: shows the title and body of the message being read.
    /// </summary>
    public class InboxMessageBox : MonoBehaviour
    {
        [SerializeField] private PropertyReference m_title = new PropertyReference();
        [SerializeField] private PropertyReference m_body = new PropertyReference();

        public string MessageTitle
        {
            set { m_title.Set(value); }
        }

        public string MessageBody
        {
            set { m_body.Set(value); }
        }
    }
}
