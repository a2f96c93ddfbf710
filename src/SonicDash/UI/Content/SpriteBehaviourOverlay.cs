/*
 * Fills an overlay page with sprite feedback. Each setup method sets the sprite image, a localised
 * formatted message, and a background tint based on the colour captured in Awake. One method
 * reports remaining free revives and the other reports banked rings.
 */
using UnityEngine;
using UnityEngine.UI;
using Localisation = Lorsalio.Localisation;

namespace SonicDash.UI.Content
{
    public class SpriteBehaviourOverlay : OverlayPage
    {
        [SerializeField]
        private Text m_behaviourText = default;

        [SerializeField]
        private Image m_spriteImage = default;

        [SerializeField]
        private Image m_backgroundImage = default;

        /// <summary>
        /// Captured once in Awake so that each setup tints from the original colour rather than
        /// compounding earlier tints.
        /// </summary>
        private Color m_initialBackgroundColour = Color.white;

        #region General Methods

        protected override void Awake()
        {
            base.Awake();

            m_initialBackgroundColour = m_backgroundImage.color;
        }

        public void SetUpFreeReviveOverlay(Sprite spriteImage, Color backgroundColour, int revivesRemaining, int initialNumRevives)
        {
            m_spriteImage.sprite = spriteImage;
            // The revive label takes the revives remaining as {0} and the initial count as {1},
            // for example 2 and 3.
            m_behaviourText.text = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString(Localisation.LanguageStringIdentifier.LABEL_SPRITE_REVIVE_FEEDBACK), revivesRemaining, initialNumRevives);
            // Colour multiplication is per channel. A white initial colour leaves the tint
            // unchanged, while an initial (0.5, 0.5, 0.5, 1) halves each colour channel of the
            // tint.
            m_backgroundImage.color = m_initialBackgroundColour * backgroundColour;
        }

        public void SetUpRingsBankedOverlay(Sprite spriteImage, Color backgroundColour, int numRingsBanked)
        {
            m_spriteImage.sprite = spriteImage;
            m_behaviourText.text = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString(Localisation.LanguageStringIdentifier.LABEL_SPRITE_RINGS_BANKED_FEEDBACK), numRingsBanked);
            m_backgroundImage.color = m_initialBackgroundColour * backgroundColour;
        }
        #endregion
    }
}
