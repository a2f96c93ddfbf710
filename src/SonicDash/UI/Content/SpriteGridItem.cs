using UnityEngine;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// Script that contains generic sprite grid item info
    /// </summary>
    public class SpriteGridItem : MonoBehaviour
    {
        
        /// <summary>
        /// The type.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// None is the default before an item is configured, distinct from Empty, which is a
            /// real open slot.
            /// </summary>
            None,
            Empty,
            Consumable,
            Durable,
            AddSlot,
        };

        private bool m_locked = false;
        private bool m_isInRoster = false;
        GameObject m_AddRowButtonChild = null;
        private Type m_itemType = Type.None;
        private int m_itemLevel = 0;


        public Type ItemType
        {
            get
            {
                return m_itemType;
            }
            set
            {
                m_itemType = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SonicDash.UI.Content.SpriteGridItem"/> is in roster.
        /// </summary>
        /// <value><c>true</c> if is in roster; otherwise, <c>false</c>.</value>
        public bool IsInRoster
        {
            get
            {
                return m_isInRoster;
            }
            set
            {
                m_isInRoster = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SonicDash.UI.Content.SpriteGridItem"/> is locked.
        /// </summary>
        /// <value><c>true</c> if locked; otherwise, <c>false</c>.</value>
        public bool Locked
        {
            get
            {
                return m_locked;
            }
            set 
            {
                m_locked = value;
            }
        }

        public GameObject AddRowButtonChild
        {
            get
            {
                return m_AddRowButtonChild;
            }
            set
            {
                m_AddRowButtonChild = value;
            }
        }


        public int ItemLevel
        {
            get
            {
                return m_itemLevel;
            }
            set
            {
                m_itemLevel = value;
            }
        }

        /// <summary>
        /// Raises the equip event.
        /// 
        /// In this case, equip event means put it into the roster, so by default the button takes you into edit mode. 
        /// so we want to do it in that case.
        /// </summary>
        public void OnEquip()
        {
            // The equip action only runs when the select page reports that it handled the
            // interaction.
            if (DoInteract())
            {
                SpriteSelectPage.Instance.OnEquipButton();
            }
        }

        /// <summary>
        /// Raises the interact event.
        /// </summary>
        public void OnInteract()
        {
            DoInteract();
        }

        /// <summary>
        /// Gets the sibling index, 
        /// 
        /// Does the appropriate processing to the interaction, and returns whether it processed the interaction.
        /// </summary>
        /// <returns><c>true</c>, if interact was done, <c>false</c> otherwise.</returns>
        bool DoInteract()
        {
            // The sibling index is the item's position in the grid, so reordering grid children
            // changes which slot an interaction refers to.
            int index = transform.GetSiblingIndex();
            return SpriteSelectPage.Instance.OnInteractionButton(index);
        }

        /// <summary>
        /// Raises the add slot event.
        /// </summary>
        public void OnAddSlot()
        {
             SpriteSelectPage.Instance.OnAddSlotButton();
        }
    } // class 

} // namespace
