using UnityEngine;
using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.UI.Content;

namespace SonicDash.UI
{
    /// <summary>
    /// A row of element objects (the characters, or the sprites in SpriteCarousel), laid out side
    /// by side with the selected element in the middle.
    /// </summary>
    public class Carousel : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] m_carouselElements = new GameObject[0];

        [SerializeField]
        private float m_elementSpacing = 200.0f;

        /// <summary>
        /// Cleared whenever the elements or the selection change; Update lays them out again.
        /// </summary>
        protected bool elementspositioned = false;

        private int m_selectedIndex = 0;

        protected GameObject[] CarouselElements
        {
            get { return m_carouselElements; }
            set { m_carouselElements = value; }
        }

        public int NumElements
        {
            get { return m_carouselElements.Length; }
        }

        public GameObject GetElement(int index)
        {
            return m_carouselElements[index];
        }

        public void SetCarouselElementSelected(GameObject element)
        {
            int index = System.Array.IndexOf(m_carouselElements, element);
            if (index >= 0)
            {
                m_selectedIndex = index;
                elementspositioned = false;
            }
        }

        /// <summary>
        /// Selects the element showing the character now in the slot.
        /// </summary>
        public void OnCharacterSlotChanged(CharacterDefines.Type character)
        {
            for (int i = 0; i < m_carouselElements.Length; i++)
            {
                CharacterSelectionButton button = m_carouselElements[i].GetComponentInChildren<CharacterSelectionButton>();
                if (button != null && button.GetCharacter() == character)
                {
                    SetCarouselElementSelected(m_carouselElements[i]);
                }
            }
        }

        /// <summary>
        /// Refreshes the prices shown on the elements.
        /// </summary>
        public virtual void UpdatePurchaseStatus()
        {
            for (int i = 0; i < m_carouselElements.Length; i++)
            {
                foreach (ProductPriceHelper helper in m_carouselElements[i].GetComponentsInChildren<ProductPriceHelper>(true))
                {
                    helper.RefreshFields();
                }
            }
        }

        /// <summary>
        /// Shows the locked content on each character not yet unlocked.
        /// </summary>
        public void UpdateLockedStatus()
        {
            for (int i = 0; i < m_carouselElements.Length; i++)
            {
                CharacterSelectionButton button = m_carouselElements[i].GetComponentInChildren<CharacterSelectionButton>();
                if (button != null)
                {
                    button.Lock(!CharacterUnLocks.Instance.GetIsUnlocked(button.GetCharacter()));
                }
            }
        }

        protected virtual void Update()
        {
            if (!elementspositioned)
            {
                for (int i = 0; i < m_carouselElements.Length; i++)
                {
                    if (m_carouselElements[i] != null)
                    {
                        m_carouselElements[i].transform.localPosition = new Vector3((i - m_selectedIndex) * m_elementSpacing, 0.0f, 0.0f);
                    }
                }
                elementspositioned = true;
            }
        }
    }
}
