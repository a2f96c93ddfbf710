using UnityEngine;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// A sprite image selector that stands for one of the saved team sprite slots.
    /// </summary>
    public class SpriteSlotImageSelector : SpriteImageSelector
    {
        [SerializeField]
        private int m_slot = 0;

        public int Slot
        {
            get { return m_slot; }
        }
    }
}
