/*
 * Shows one of three images from a SpriteInstance on a child Image, switching between a
 * placeholder object and the sprite object, with a separate locked overlay. SetSprite and Reset
 * change the held instance and then call RefreshContent, which sets what is visible;
 * RefreshContent is virtual, so a subclass can replace that step.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI.Content
{
    using Sprites;

    public class SpriteImageSelector : MonoBehaviour
    {
        #region Enums
        public enum SpriteImage
        {
            DisplayImage,
            DisplayImageEvolved,
            ButtonImage,
        }
        #endregion


        #region Constructor
        public SpriteImageSelector()
        {
            // The constructor runs before Unity fills the serialised fields, so this refresh finds
            // every reference null and only clears the instance.
            Reset(true);
        }
        #endregion


        #region Public Methods
        public SpriteInstance GetSprite()
        {
            return m_spriteInstance;
        }

        /// <summary>
        /// slotUnlocked drives only the locked overlay; it does not stop the sprite being shown.
        /// </summary>
        public void SetSprite(SpriteInstance spriteInstance, bool slotUnlocked = true)
        {
            m_spriteInstance = spriteInstance;
            RefreshContent(slotUnlocked);
        }

        public void Reset(bool slotUnlocked = true)
        {
            m_spriteInstance = null;
            RefreshContent(slotUnlocked);
        }

        public virtual void RefreshContent(bool slotUnlocked = true)
        {
            // Each check treats both a real null and a destroyed Unity object as missing:
            // ReferenceEquals catches the first, and UnityEngine.Object's Equals override reports
            // a destroyed object as equal to null.
            bool haveNoneContent        = (false == ReferenceEquals(m_noneContent, null)) && (false == m_noneContent.Equals(null));
            bool haveSpriteContent      = (false == ReferenceEquals(m_spriteContent, null)) && (false == m_spriteContent.Equals(null));
            bool haveLockedContent      = (false == ReferenceEquals(m_lockedContent, null)) && (false == m_lockedContent.Equals(null));

            // The locked overlay is set whether or not a sprite is held.
            if (haveLockedContent)
                m_lockedContent.SetActive(!slotUnlocked);   

            if (ReferenceEquals(m_spriteInstance, null))
            {
                if (haveNoneContent)
                    m_noneContent.SetActive(true);

                if (haveSpriteContent)
                    m_spriteContent.SetActive(false);
            }
            else
            {    
                if (haveNoneContent)
                    m_noneContent.SetActive(false);

                if (haveSpriteContent && m_spriteContent)
                {
                    m_spriteContent.SetActive(true);
                    // m_spriteContent must carry an Image component; m_spriteImage picks which of
                    // the instance's three images it gets, and a value outside the three leaves
                    // the sprite as it was.
                    Image spriteImage = m_spriteContent.GetComponent<Image>();

                    if (m_spriteImage == SpriteImage.DisplayImage)
                    {
                        spriteImage.sprite = m_spriteInstance.DisplayImage;
                    }
                    else if ( m_spriteImage == SpriteImage.DisplayImageEvolved)
                    {
                        spriteImage.sprite = m_spriteInstance.DisplayImageEvolved;
                    }
                    else if (m_spriteImage == SpriteImage.ButtonImage)
                    {                      
                        spriteImage.sprite = m_spriteInstance.ButtonImage;
                    }
                }
            }
        }
        #endregion


        #region Private Serialised Members

        [SerializeField]
        private SpriteImage m_spriteImage = SpriteImage.DisplayImage;

        [SerializeField]
        private GameObject m_noneContent = null;

        [SerializeField]
        private GameObject m_spriteContent = null;

        [SerializeField]
        private GameObject m_lockedContent = null;
        #endregion


        #region Class Members
        private SpriteInstance m_spriteInstance = null;
        #endregion
    }
}
