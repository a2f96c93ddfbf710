using UnityEngine;
using SonicDash.Sprites;

namespace SonicDash.UI
{
    /// <summary>
    /// Content of the sprite drop dialog: the sprite won, set before the page opens.
    /// </summary>
    public class SpriteDropDialog : MonoBehaviour
    {
        [SerializeField]
        private PropertyReference m_spriteImage = new PropertyReference();

        private SpriteInstance m_spriteWon;

        public SpriteInstance SpriteWon
        {
            get { return m_spriteWon; }
            set
            {
                m_spriteWon = value;
                m_spriteImage.Set(value != null ? value.DisplayImage : null);
            }
        }

        public bool AwardingFTUESprite { get; set; }
    }
}
