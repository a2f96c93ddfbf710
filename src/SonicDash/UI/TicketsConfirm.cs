using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// Content of the tickets confirmation dialog: says either that the tickets were refilled or
    /// that they are already full.
    /// </summary>
    public class TicketsConfirm : MonoSingleton<TicketsConfirm>
    {
        [SerializeField] private PropertyReference m_refilledContent = new PropertyReference();
        [SerializeField] private PropertyReference m_fullContent = new PropertyReference();

        public void SetRefilled(bool refilled)
        {
            m_refilledContent.Set(refilled);
            m_fullContent.Set(!refilled);
        }
    }
}
