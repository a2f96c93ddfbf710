/*
 * Copies one filled-in DialogProperties bundle into five bound UI properties. The caller builds
 * the bundle and passes it to SetDialogProperties, which forwards each value through
 * PropertyReference.Set.
 */
using UnityEngine;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// Results dialog of a sprite evolution: shows the evolved sprite's name, level, ability,
    /// image and the XP it awards.
    /// </summary>
    public class SpriteEvolveDialog : MonoBehaviour
    {
        /// <summary>
        /// A plain holder whose five fields map one to one onto the bound properties below.
        /// </summary>
        public class DialogProperties
        {
            public string m_name;
            public int m_level;
            public string m_ability;
            public Sprite m_image;
            public int m_xpReward;
        }

        [SerializeField] private PropertyReference m_spriteName = new PropertyReference();
        [SerializeField] private PropertyReference m_spriteLevel = new PropertyReference();
        [SerializeField] private PropertyReference m_spriteAbility = new PropertyReference();
        [SerializeField] private PropertyReference m_spriteImage = new PropertyReference();
        [SerializeField] private PropertyReference m_xpReward = new PropertyReference();

        /// <summary>
        /// The properties argument must not be null, since every field is read from it. An unbound
        /// reference is skipped, and the int level and XP become strings when the bound member is a
        /// string.
        /// </summary>
        public void SetDialogProperties(DialogProperties properties)
        {
            m_spriteName.Set(properties.m_name);
            m_spriteLevel.Set(properties.m_level);
            m_spriteAbility.Set(properties.m_ability);
            m_spriteImage.Set(properties.m_image);
            m_xpReward.Set(properties.m_xpReward);
        }
    }
}
