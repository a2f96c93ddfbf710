/*
 * Base for per-sprite runtime state that links a Sprite to its SpriteBehaviour and to the in-game
 * objects created for it. The active flag is kept here whether or not objects are loaded.
 * SetEffectActive records the flag and toggles the effect object only while both objects are
 * loaded, and OnSpriteInstanceLoad applies the recorded flag when the objects arrive. Subclasses
 * supply the ring value and the images, and may override Reset and PackData.
 */
using UnityEngine;

namespace SonicDash.Sprites
{
    public abstract class SpriteInstance
    {
        private Sprite m_parent;
        private SpriteBehaviour.SpriteBehaviour m_parentBehaviour;

        // Things that are populated by MonoBehaviour
        private GameObject          m_inGameInstance;           //  What's inherited from SpriteBehaviour
        private ParticleSystem      m_inGameActiveEffect;       //  What's inherited from SpriteBehaviour

        /// <summary>
        /// Starts as null from the constructor; any code can assign it, but only subclasses can
        /// read it.
        /// </summary>
        public SpriteInstanceChangedFunc OnChangedFunc
        {
            protected get; set;
        }
        
        private bool m_behaviourActive; //  Should SpriteBehaviour change active state when this changes
        public abstract int RingBreakdownValue { get; }
        public abstract UnityEngine.Sprite DisplayImage { get; }
        public abstract UnityEngine.Sprite DisplayImageEvolved { get; }
        public abstract UnityEngine.Sprite ButtonImage { get; }


        public SpriteInstance(Sprite parent, SpriteBehaviour.SpriteBehaviour parentBehaviour)
        {
            m_parent = parent;
            m_parentBehaviour = parentBehaviour;

            OnChangedFunc = null;
        }


        public Sprite Parent { get { return m_parent; } }
        public SpriteBehaviour.SpriteBehaviour Behaviour { get { return m_parentBehaviour; } }


        public virtual void Reset(PlayerStateWriter writer) { }
        /// <summary>
        /// The default packs nothing and returns 0.
        /// </summary>
        public virtual int PackData() { return 0; }


        /// <summary>
        /// Called when the in-game object is created; the effect object is set to match
        /// m_behaviourActive here.
        /// </summary>
        public void OnSpriteInstanceLoad(GameObject inGameInstance, ParticleSystem inGameActiveEffect)
        {
            m_inGameInstance = inGameInstance;
            m_inGameActiveEffect = inGameActiveEffect;

            // Both objects have to be present before the effect is touched; otherwise the flag
            // waits for a later load.
            if(m_inGameInstance != null && m_inGameActiveEffect != null)
            {
                m_inGameActiveEffect.gameObject.SetActive(m_behaviourActive);
            }
        }


        /// <summary>
        /// Drops the references only; the recorded active flag is kept for the next load.
        /// </summary>
        public void OnSpriteInstanceUnload()
        {
            m_inGameInstance = null;
            m_inGameActiveEffect = null;
        }
        
        
        public bool IsActive() { return m_behaviourActive; }
        
        public void SetEffectActive(bool active)
        {
            // Setting the current value again does nothing.
            if(m_behaviourActive != active)
            {
                m_behaviourActive = active;

                //  Only enable / disable if we can
                if(m_inGameInstance != null && m_inGameActiveEffect != null)
                {
                    m_inGameActiveEffect.gameObject.SetActive(active);
                }
            }
        }
    }
}
