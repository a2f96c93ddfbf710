/*
 * Binds character content to a numbered slot. On enable and on Refresh, it sets the character that
 * CharacterLoader reports for m_slot. It also exposes whether content was found and that content's
 * UI Image sprite.
 */
using UnityEngine;

namespace SonicDash.UI.Content
{
    public class CharacterSlotSpecificContent : CharacterSpecificContent
    {
        [SerializeField]
        private int m_slot = 0;

        public int Slot { get { return m_slot; } }
        /// <summary>
        /// The empty setter ignores assignments. The value is always recomputed from
        /// GetCharacterContent.
        /// </summary>
        public bool ValidCharacterSelected { get { return GetCharacterContent() != null; } private set { } }

        public void Refresh()
        {
            SetFromCharacterToLoad();
        }

        public Sprite GetCharacterImage()
        {
            GameObject characterImage = GetCharacterContent();

            if(characterImage == null)
            {
                return null;
            }

            // Assumes the content object has an Image. Without one, reading the sprite throws.
            UnityEngine.UI.Image characterImageCompoent = characterImage.GetComponent<UnityEngine.UI.Image>();

            return characterImageCompoent.sprite;
        }

        protected void OnEnable()
        {
            SetFromCharacterToLoad();
        }

        private void SetFromCharacterToLoad()
        {
            SetCharacter(Player.CharacterLoader.Instance.GetCharacterToLoad(m_slot));
        }
    }
}
