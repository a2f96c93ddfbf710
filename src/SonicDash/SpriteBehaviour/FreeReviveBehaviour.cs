/*
 * Counts free revives down from a serialized starting number, which is copied into a runtime
 * counter on Awake.
 */
using SonicDash.Constants;
using SonicDash.Sprites;
using UnityEngine;

namespace SonicDash.SpriteBehaviour
{
    // Tracks the number of free revives available
    public class FreeReviveBehaviour : SpriteBehaviour
    {
        [SerializeField]
        private int m_numRevives;

        /// <summary>
        /// Working count; the serialized m_numRevives stays untouched and is exposed as
        /// InitialNumRevives.
        /// </summary>
        private int m_revivesRemaining;
        
        public void Awake()
        {
            m_revivesRemaining = m_numRevives;
        }

        /// <summary>
        /// True while at least one revive remains; zero or below means none.
        /// </summary>
        public bool HasFreeRevive()
        {
            return (m_revivesRemaining > 0);
        }

        public void UseFreeRevive()
        {
            m_revivesRemaining--;
        }
        
        public int RevivesRemaining
        {
            get
            {
                return (m_revivesRemaining);
            }
        }
        
        public int InitialNumRevives
        {
            get
            {
                return (m_numRevives);
            }
        }
    }
}
