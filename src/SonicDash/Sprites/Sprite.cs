using Lorsalio.Localisation;
using SonicDash.Constants;
using UnityEngine;

namespace SonicDash.Sprites
{
    /// <summary>
    /// Represents a Sprite definition structure (i.e. types defined in an XML)
    /// </summary>
    public abstract class Sprite : MonoBehaviour
    {
        // ---PROPERTIES----

        [SerializeField]
        private bool m_IsFTUESprite;

        /// <summary>
        /// Paid either in rings or in red rings, never both; the flag picks which accessor returns
        /// it.
        /// </summary>
        [SerializeField]
        private int m_cost; // The default cost of a sprite, to purchase

        [SerializeField]
        private bool m_costRedRings;

        // When populating a list of sprites (e.g. the list of sprites in the inventory)
        // this value dictates how high up the list a certain sprite should be.
        // Higher values come first.
        [SerializeField]
        private int m_sortWeighting;

        [SerializeField]
        private SpriteEffects m_effectPrefab = null;

        //Identifier to use when searching through language file for the name of the sprite
        [SerializeField]
        public LanguageStringIdentifier NameStringIdentifier;

        //Identifier to use when searching through language file for the sprite description
        [SerializeField]
        public LanguageStringIdentifier AbilityStringIdentifier;

        //Used to determine if this sprite is currently available in the latest build. Emulates 
        //unreleased sprites
        [SerializeField]
        private bool m_isEnabledInGame = true;

        //The display colors to use for the sprite in UI elements
        [SerializeField]
        private Color m_primaryColour = Color.white;
        [SerializeField]
        private Color m_secondaryColour = Color.white;

        //Rarity of this sprite being dropped. Higher value means this sprite will have a higher chance
        //of appear versus other sprites with a lower value
        [SerializeField]
        public float DropRate = 1.0f;

        /// <summary>
        /// The definition is reset here and replaced later by Initialise, so it is empty until
        /// then.
        /// </summary>
        public Sprite()
        {
            m_definition.Reset();
        }

        public void Initialise(SpriteDefinition definition)
        {
            m_definition = definition;
        }

        //Is this sprite currently enabled in the latest build
        public bool GetIsEnabledInGame()
        {
            return m_isEnabledInGame;
        }

        public bool GetIsFTUESprite()
        {
            return m_IsFTUESprite;
        }

        // ---ACCESSORS---
        public SpriteDefinition Definition
        {
            get { return m_definition; }
        }

        public SpriteDefines.SpriteType Type { get { return m_definition.Type; } }

        public string Name
        {
            get { return m_definition.Name; }
        }

        public int CostRings
        {
            // Zero when the sprite is priced in red rings.
            get { return (m_costRedRings == false) ? m_cost : 0; }
        }

        public int CostRedRings
        {
            get { return (m_costRedRings == false) ? 0 : m_cost; }
        }

        public int SortWeighting
        {
            get { return m_sortWeighting; }
        }

        private SpriteDefinition m_definition;

        public GameObject EffectPrefab
        {
            // Throws if no effect prefab is assigned, because the field is dereferenced directly.
            get { return m_effectPrefab.gameObject; }
        }

        public Color PrimaryColour
        {
            get { return m_primaryColour;  }
        }

        public Color SecondaryColour
        {
            get { return m_secondaryColour; }
        }
    }
}
