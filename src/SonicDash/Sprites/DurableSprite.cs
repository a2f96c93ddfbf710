using System.Collections.Generic;
using UnityEngine;
using SonicDash.Constants;

namespace SonicDash.Sprites
{
    /// <summary>
    /// DurableSprites are sprites that gain levels and evolve from a child phase to a teen phase and then to an adult phase.
    /// </summary>
    public class DurableSprite : Sprite
    {
        //========Variables
    
        [SerializeField]
        UnityEngine.Sprite m_displayImageChild;
        /// <summary>
        /// Images for each phase, chosen by DurableSpriteInstance from the current level.
        /// </summary>
        [SerializeField]
        UnityEngine.Sprite m_displayImageTeen;
        [SerializeField]
        UnityEngine.Sprite m_displayImageAdult;
    
        [SerializeField]
        UnityEngine.Sprite m_buttonImageChild;
        [SerializeField]
        UnityEngine.Sprite m_buttonImageTeen;
        [SerializeField]
        UnityEngine.Sprite m_buttonImageAdult;
    
        //Granted upon evolving to the teen phase
        [SerializeField]
        int m_firstEvolveAwardedXP;

        //Granted upon evolving to the adult phase
        [SerializeField]
        int m_secondEvolveAwardedXP;
    
        //Granted upon reaching the maximum level
        [SerializeField]
        int m_maxLevelAwardedXP;
    
        //Which level is considered a teen. Everything after this is also a teen until the adult phase
        [SerializeField]
        Level m_teenLevelStart = Level.Level5;
    
        //Level at which we are an adult. Everything after this is also an adult
        [SerializeField]
        Level m_adultLevelStart = Level.Level10;
    
        //Ingredients needed to evolve that have to be supplied, others are determined by the game (like money for evolving)
        [SerializeField]
        [HideInInspector]
        List<SpriteEvolveIngredient> m_teenEvolveRecipe = new List<SpriteEvolveIngredient>()
        {
            new SpriteEvolveIngredient(SpriteDefines.SpriteType.None, 0),
            new SpriteEvolveIngredient(SpriteDefines.SpriteType.Durable, 1),
        };
        //Ingredients needed to evolve that have to be supplied, others are determined by the game (like money for evolving)
        [HideInInspector]
        [SerializeField]
        List<SpriteEvolveIngredient> m_adultEvolveRecipe = new List<SpriteEvolveIngredient>()
        {
            new SpriteEvolveIngredient(SpriteDefines.SpriteType.Consumable, 0),
            new SpriteEvolveIngredient(SpriteDefines.SpriteType.Durable, 1),
            new SpriteEvolveIngredient(SpriteDefines.SpriteType.Durable, 5)
        };
    
        //Level at which we can evolve to the teen stage
        Level m_evolveToTeenLevel = Level.Level4;
    
        //Level at which we can evolve to the adult stage
        Level m_evolveToAdultLevel = Level.Level9;

        //========SETUP=======
        
        public enum Level
        {
            /// <summary>
            /// Values are zero based and saved as ints, so the order must stay fixed.
            /// </summary>
            Level1 = 0,
            Level2,
            Level3,
            Level4,
            Level5,
            Level6,
            Level7,
            Level8,
            Level9,
            Level10,
            Level11,
            Level12,
            Level13,
            Level14,
            Level15,
            
            /// <summary>
            /// Count marker, not a reachable level; it sizes the level probability array in the
            /// inventory.
            /// </summary>
            LevelMax,
        }

        public void Awake()
        {
            //Determine the levels at which we can evolve
            m_evolveToTeenLevel = m_teenLevelStart - 1;
            // Derived from the phase starts: with defaults Level10 - 1 = Level9. Changing the
            // starts in the inspector moves these too.
            m_evolveToAdultLevel = m_adultLevelStart - 1;
        }

        //=========ACCESSORS=======

        public List<SpriteEvolveIngredient> GetTeenEvolveRecipe()       { return m_teenEvolveRecipe; }

        public List<SpriteEvolveIngredient> GetAdultEvolveRecipe()      { return m_adultEvolveRecipe; }

        public UnityEngine.Sprite DisplayImageChild                     { get { return m_displayImageChild; } }

        public UnityEngine.Sprite DisplayImageTeen                      { get { return m_displayImageTeen; } }

        public UnityEngine.Sprite DisplayImageAdult                     { get { return m_displayImageAdult; } }

        public UnityEngine.Sprite ButtonImageChild                      { get { return m_buttonImageChild; } }

        public UnityEngine.Sprite ButtonImageTeen                       { get { return m_buttonImageTeen; } }

        public UnityEngine.Sprite ButtonImageAdult                      { get { return m_buttonImageAdult; } }

        public Level EvolveToTeenLevel                                  { get { return m_evolveToTeenLevel; } }

        public Level EvolveToAdultLevel                                 { get { return m_evolveToAdultLevel; } }

        public Level TeenLevelStart                                     { get { return m_teenLevelStart; } }

        public Level AdultLevelStart                                    { get { return m_adultLevelStart; } }

        public List<SpriteEvolveIngredient> TeenEvolveRecipe            { get { return m_teenEvolveRecipe; } }

        public List<SpriteEvolveIngredient> AdultEvolveRecipe           { get { return m_adultEvolveRecipe; } }

        public int FirstEvolveAwardedXP                                 { get { return m_firstEvolveAwardedXP; } }

        public int SecondEvolveAwardedXP                                { get { return m_secondEvolveAwardedXP; } }

        public int MaxLevelAwardedXP                                    { get { return m_maxLevelAwardedXP; } }
    }
}
